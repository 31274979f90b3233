using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

using QuadaRo.Update.Enums;
using QuadaRo.Update.Model;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Dialogs.UserControls
{
	/// <summary>
	/// Interaction logic for BetaSection.xaml
	/// </summary>
	public partial class BetaSection : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

        public BetaSection()
        {
            InitializeComponent();
            this.Loaded += (object sender, RoutedEventArgs args) =>
            {
                CustomizeBetaSection();
            };
        }

        private void CustomizeBetaSection()
        {
            try
            {
                if (CustomizedSection.Length > 10)
                {
                    Object obj = System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader.Create(new StringReader(CustomizedSection)));
                    _customgrid.Children.Add((UIElement)obj);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Customized section from server's side
        /// </summary>
        private string _sCustomizedSection = "";
        public string CustomizedSection
        {
			get { return _sCustomizedSection; }
			set
            {
                if (value != _sCustomizedSection)
                {
                    _sCustomizedSection = value;
                    OnPropertyChanged("CustomizedSection");
                }
            }
        }

        public DownloadHelperModel DownloadHelper { get; set; }

        public UpdateManagerView WindowParent { get; set; }

        /// >
        /// Events
        /// <
        
        /// <summary>
        /// In case of Beta - Join Click
        /// </summary>
        private void JoinClick(object sender, RoutedEventArgs e)
        {
            Uri webpage = new Uri("https://www.vendor.example/Support/BetaProgram/Overview.aspx");
            if (webpage != null && webpage.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(webpage.ToString());
            }
        }

        /// <summary>
        /// In case of Beta - Learn More Click
        /// </summary>
        private void WhatsNew(object sender, RoutedEventArgs e)
        {
            Uri url = (Uri)((Button)sender).CommandParameter;

            if (url != null && url.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(url.ToString());
            }
        }

        private void CustomizationLink(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Uri url = e.Uri;

            if (url != null && url.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(url.ToString());
            }
            e.Handled = true;
        }

        private void InstallClick(object sender, RoutedEventArgs e)
        {
            DeploymentModel item = (DeploymentModel)((Button)sender).CommandParameter;

            if (item.Action == UpdateItemAction.Download || item.Action == UpdateItemAction.RetryDownload)
            {
                item.Progress = 0;
                item.PropertyChanged += ItemPropertyChanged;

                DownloadHelper.Start(item, false);
            }
            else if(item.Action == UpdateItemAction.CancelDownload)
            {
                DownloadHelper.Cancel(item);
            }
            else if(item.Action == UpdateItemAction.Apply)
            {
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
        }
        
        /// <summary>
        /// Listen to Item's Progress and State
        /// </summary>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeploymentModel bdManager = (DeploymentModel)sender;

            // When download progress is complete next step can be executed.
            if (bdManager.Action == UpdateItemAction.Apply)
            {
                bdManager.PropertyChanged -= ItemPropertyChanged; //In case that the download is retried. To avoid 2 or more events.

                if (WindowParent.ActionType == DialogReturnType.Install)
                {
                    WindowParent.PrepareToStartInstall(bdManager);
                    return;
                }
                WindowParent.PrepareToApplyPatch(bdManager);
            }
        }

        #region Property Change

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
