/*
 * Holds one entry of the Update Manager's list. The identity fields are plain properties set when
 * the entry is built. State, Action and Progress raise PropertyChanged on every assignment, so
 * bound views refresh as a download or install moves on.
 */
using System;
using System.ComponentModel;
using QuadaRo.Update.Enums;

namespace QuadaRo.Update.Dialogs
{
    /// <summary>
    /// One build or patch in the Update Manager: installed, downloaded or offered by the service.
    /// </summary>
    public class DeploymentModel : INotifyPropertyChanged
    {
        private UpdateItemState _state;
        private UpdateItemAction _action;
        private int _progress;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string GUID { get; set; }
        public Uri URL { get; set; }
        public Uri DescriptionURL { get; set; }
        public Version FullVersion { get; set; }
        /// <summary>
        /// Sequence orders packages against each other. FullVersion is the version shown to the
        /// user, and it equals Sequence when a local package has no version of its own.
        /// </summary>
        public Version Sequence { get; set; }
        public string Path { get; set; }
        public int DeploymentType { get; set; }
        public bool IsPatch { get; set; }
        public bool IsCurrent { get; set; }

        public UpdateItemState State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged(nameof(State)); }
        }

        public UpdateItemAction Action
        {
            get { return _action; }
            set { _action = value; OnPropertyChanged(nameof(Action)); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }

        /// <summary>
        /// The event is raised even when the new value equals the old one. With no subscribers
        /// nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
