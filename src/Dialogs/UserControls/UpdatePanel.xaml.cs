/*
 * Lists deployments for update, newest FullVersion first, with the control itself as the data
 * context for its bindings. Each row's action button is routed by the item's Action: download or
 * retry through DownloadHelper while subscribing to the item's changes, cancel, apply through
 * WindowParent as install or patch, or remove by rolling back from the current item. When a
 * watched download reaches NotAppliedDownloaded, updateRolled marks older downloaded items as
 * rolled, relative to that item or to the last installed version, and an item that is not a patch
 * goes straight to patching. Per-row popups show more details and close with a button or the
 * Escape key.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.IO.Compression;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

using QuadaRo.Update.Enums;
using QuadaRo.Update.Model;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Dialogs.UserControls
{
	/// <summary>
	/// Interaction logic for UpdatePanel.xaml
	/// </summary>
	public partial class UpdatePanel : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Raised by OnPropertyChanged when Deployments or InstalledDeployment is given a different
		/// instance.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for Deployments.
        /// </summary>
        private UpdateItemList _deployments;
        /// <summary>
        /// Backing field for InstalledDeployment, whose last entry updateRolled treats as the
        /// installed version.
        /// </summary>
        private VersionList _installedDeployment;

        /// >
        /// Constructor
        /// <

        public UpdatePanel()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties, such as
            // Deployments and InstalledDeployment.
            this.DataContext = this;
            // The sort acts on the Items view, so rows show highest FullVersion first whatever the
            // source order.
            detaillstView.Items.SortDescriptions.Add(new SortDescription("FullVersion", ListSortDirection.Descending));
        }

        public DownloadHelperModel DownloadHelper { get; set; }

        public UpdateManagerView WindowParent { get; set; }

        public UpdateModel Model { get; private set; }

        public UpdateItemList Deployments
		{
			get { return _deployments; }
			set
            {
                // Only a different list instance raises the notification; changes made inside the
                // same list do not pass through here.
                if (value != _deployments)
                {
                    _deployments = value;
                    OnPropertyChanged("Deployments");
                }
            }
        }

        public VersionList InstalledDeployment
        {
            get { return _installedDeployment; }
            set
            {
                if (value != _installedDeployment)
                {
                    _installedDeployment = value;
                    OnPropertyChanged("InstalledDeployment");
                }
            }
        }
        /// >
        /// Events
        /// <

        private void MoreInfo_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup is looked up by name from the button's parent, so each row opens its
                // own popup.
                Popup popup = (((FrameworkElement)((Button)sender).Parent).FindName("popupWnd") as Popup);
                popup.IsOpen = true;

                Button button = (Button)popup.FindName("popupclose");
                // Focus moves inside the popup so that its KeyUp can see the Escape key.
                button.Focus();

                // Removing before adding keeps a single Escape handler when the popup is opened
                // again.
                popup.KeyUp -= new KeyEventHandler(popup_KeyUp);
                popup.KeyUp += new KeyEventHandler(popup_KeyUp);
            }
            catch (Exception ex)
            {
                // A missing popup or close button ends up here and is only logged.
                FileOperations.Log(LogLevel.Error, "Error: " + ex.Message + Environment.NewLine + "Stack: " + ex.StackTrace);
            }
        }

        private void popup_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape closes the popup; its handler stays attached until the close button or
            // the next open replaces it.
            if (e.Key == Key.Escape)
            {
                (sender as Popup).IsOpen = false;
            }
        }

        private void Popup_Close_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Popup popup = (((FrameworkElement)((Button)sender).Parent).FindName("popupWnd") as Popup);
                popup.IsOpen = false;


                // Detaches the Escape handler attached when the popup was opened.
                popup.KeyUp -= new KeyEventHandler(popup_KeyUp);
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, "Error: " + ex.Message + Environment.NewLine + "Stack: " + ex.StackTrace);
            }
        }

        private void navigateToDescription(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Uri url = e.Uri;
            // A null or relative link opens nothing.
            if (url != null && url.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(url.ToString());
            }
        }

        /// <summary>
        /// Use to clean other windows if have and is needed before 
        /// window dialog is closed.
        /// </summary>
        public void ClosingDialog()
        {
            
        }
        
        #region Item_Actions

        /// <summary>
        /// Marks downloaded, not yet applied items as rolled when their Sequence is below the given
        /// item's or below the last installed version. Example: item 1.0.5 and installed 1.0.3: a
        /// downloaded 1.0.4 becomes rolled, while 1.0.6 and the item itself stay as they are.
        /// </summary>
        private void updateRolled(DeploymentModel item)
        {
            Version installedVer = null;
            Version currentSeqVer = item.Sequence;
            if (InstalledDeployment.Count > 0)
            {
                // With an empty installed list, only the item's own sequence is compared.
                installedVer = InstalledDeployment.Last();
            }

            foreach (DeploymentModel sItem in detaillstView.Items)
            {
                if (sItem.State == UpdateItemState.NotAppliedDownloaded)
                {
                    if (sItem.Sequence < currentSeqVer)
                        sItem.State = UpdateItemState.NotAppliedRolled;
                    else if (installedVer != null && sItem.Sequence < installedVer)
                        sItem.State = UpdateItemState.NotAppliedRolled;
                }
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeploymentModel deployment = (DeploymentModel)sender;

            // Only State changes matter here; progress updates are ignored.
            if (e.PropertyName == "State")
            {
                // Refresh re-applies the sort and redraws the rows so each action button matches
                // the new state.
                if (deployment.State == UpdateItemState.Downloading || deployment.State == UpdateItemState.Available)
                    detaillstView.Items.Refresh();
                else if (deployment.State == UpdateItemState.NotAppliedDownloaded)
                {
                    updateRolled(deployment);
                    detaillstView.Items.Refresh();

                    // Unsubscribing stops later state changes of this finished item from running
                    // the rolling pass again.
                    deployment.PropertyChanged -= item_PropertyChanged;
                }

                // An item that is not a patch is applied as soon as its download finishes, without
                // the user pressing Apply.
                if (!deployment.IsPatch && deployment.State == UpdateItemState.NotAppliedDownloaded)
                {
                    deployment.PropertyChanged -= item_PropertyChanged;
                    WindowParent.PrepareToApplyPatch(deployment);
                }
            }
        }

        private void action_Button_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter must be the row's ListViewItem, and the item is recovered from that
            // container.
            ListViewItem lvi = (ListViewItem)((Button)sender).CommandParameter;
            DeploymentModel item = (DeploymentModel)detaillstView.ItemContainerGenerator.ItemFromContainer(lvi);

            if (item.Action == UpdateItemAction.Download || item.Action == UpdateItemAction.RetryDownload)
            {
                // Progress is reset, and the handler is removed before being added, so a retry
                // starts at zero with a single subscription.
                item.Progress = 0;
                item.PropertyChanged -= item_PropertyChanged;
                item.PropertyChanged += item_PropertyChanged;

                DownloadHelper.Start(item, false);
            }
            else if (item.Action == UpdateItemAction.CancelDownload)
            {
                DownloadHelper.Cancel(item);
            }
            else if (item.Action == UpdateItemAction.Apply)
            {
                // Apply does nothing while the item has no path; otherwise install dialogs install
                // and the others patch.
                if (!string.IsNullOrEmpty(item.Path))
                {
                    if (WindowParent.ActionType == DialogReturnType.Install)
                    {
                        WindowParent.PrepareToStartInstall(item);
                        return;
                    }
                    WindowParent.PrepareToApplyPatch(item);
                }
            }
            else if (item.Action == UpdateItemAction.Remove)
            {
                // The first item flagged IsCurrent is the rollback source; if none is flagged,
                // null is passed.
                DeploymentModel current = null;
                foreach (DeploymentModel model in detaillstView.ItemsSource)
                {
                    if (model.IsCurrent)
                    {
                        current = model;
                        break;
                    }
                }
                WindowParent.PrepareToRollbackPatch(current, item);
            }
        }

          #endregion

        #region property_change

        /// <summary>
        /// Raises PropertyChanged for the named property when anyone is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new
                    PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
