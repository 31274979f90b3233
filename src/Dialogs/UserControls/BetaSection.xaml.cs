/*
 * Shows a beta offer whose optional extra content comes from the server as a XAML string, and lets
 * the user join, read more, or download and apply a deployment item. When the control loads, the
 * string is read node by node, checked against a fixed list of allowed element types, and only
 * then turned into an element placed inside _customgrid. Download and apply requests go through
 * DownloadHelper and WindowParent, so both must be set before any button is used. A download is
 * watched through the item's PropertyChanged event, and once the item's Action turns to Apply it
 * is handed to the parent for install or patching.
 */
using System;
using System.IO;
using System.Xml;
using System.Xaml;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Documents;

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
		/// <summary>
		/// Raised by OnPropertyChanged when CustomizedSection is given a different string.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        public BetaSection()
        {
            InitializeComponent();
            // The content is built on Loaded rather than in the constructor, so a
            // CustomizedSection set after construction is the one used; it runs on every Loaded
            // event.
            this.Loaded += (object sender, RoutedEventArgs args) =>
            {
                CustomizeBetaSection();
            };
        }

        /// <summary>
        /// What the server's customized section may be made of: text, links, images and the panels
        /// that lay them out. No other type, markup extension included, is created from it, and
        /// no factory method is called.
        /// </summary>
        private static readonly Type[] CustomizedSectionTypes =
        {
            typeof(Grid), typeof(RowDefinition), typeof(ColumnDefinition), typeof(StackPanel), typeof(WrapPanel), typeof(DockPanel),
            typeof(Border), typeof(TextBlock), typeof(Label), typeof(Image), typeof(Run), typeof(Span), typeof(Bold), typeof(Italic),
            typeof(Underline), typeof(Hyperlink), typeof(LineBreak)
        };

        private void CustomizeBetaSection()
        {
            try
            {
                // Strings of ten characters or fewer, including the empty default, are skipped and
                // nothing is added to the grid.
                if (CustomizedSection.Length > 10)
                {
                    // The nodes are first copied into a XamlNodeList so that every node is checked
                    // before any object exists; Load only runs once the whole string has passed.
                    var nodes = new XamlNodeList(System.Windows.Markup.XamlReader.GetWpfSchemaContext());
                    using (var reader = new XamlXmlReader(System.Xml.XmlReader.Create(new StringReader(CustomizedSection)), nodes.Writer.SchemaContext))
                    {
                        while (reader.Read())
                        {
                            // A start of any element type not in CustomizedSectionTypes, or a
                            // start of x:FactoryMethod, stops the read; for example, a Button
                            // element is refused here because Button is not in the array.
                            if ((reader.NodeType == XamlNodeType.StartObject && Array.IndexOf(CustomizedSectionTypes, reader.Type.UnderlyingType) < 0) ||
                                (reader.NodeType == XamlNodeType.StartMember && reader.Member == XamlLanguage.FactoryMethod))
                            {
                                // The message carries the refused type's name, or the member's
                                // name when there is no type, and it reaches the user through the
                                // catch below.
                                throw new XamlParseException(reader.Type?.Name ?? reader.Member.Name);
                            }
                            nodes.Writer.WriteNode(reader);
                        }
                    }
                    // Closing the writer completes the node list so that GetReader can replay it.
                    nodes.Writer.Close();
                    Object obj = System.Windows.Markup.XamlReader.Load(nodes.GetReader());
                    // The root must be a UIElement; a root such as a bare Run is not one, so the
                    // cast throws and the catch below handles it.
                    _customgrid.Children.Add((UIElement)obj);
                }
            }
            catch(Exception ex)
            {
                // Malformed XML, a refused node or a failed cast all end here, and the grid is
                // left without the new child because Add is the last step.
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
                // Assigning the same string again raises no notification.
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
            // The button's CommandParameter must hold a Uri; a null or relative one opens nothing.
            Uri url = (Uri)((Button)sender).CommandParameter;

            if (url != null && url.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(url.ToString());
            }
        }

        private void CustomizationLink(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Uri url = e.Uri;

            // The links come with the server's section, so only web pages are opened.
            if (url != null && url.IsAbsoluteUri && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(url.ToString());
            }
            // Handled is set whether or not the link was opened, so the event goes no further.
            e.Handled = true;
        }

        private void InstallClick(object sender, RoutedEventArgs e)
        {
            // The button's CommandParameter must be the DeploymentModel the row stands for.
            DeploymentModel item = (DeploymentModel)((Button)sender).CommandParameter;

            if (item.Action == UpdateItemAction.Download || item.Action == UpdateItemAction.RetryDownload)
            {
                // Progress is reset so a retried download starts from zero.
                item.Progress = 0;
                // Removing before adding keeps exactly one subscription, however many times the
                // item is downloaded or retried.
                item.PropertyChanged -= ItemPropertyChanged;
                item.PropertyChanged += ItemPropertyChanged;

                DownloadHelper.Start(item, false);
            }
            else if(item.Action == UpdateItemAction.CancelDownload)
            {
                DownloadHelper.Cancel(item);
            }
            else if(item.Action == UpdateItemAction.Apply)
            {
                // Apply does nothing while the item has no downloaded path.
                if (!string.IsNullOrEmpty(item.Path))
                {
                    // In an install dialog the item is installed; otherwise it is applied as a
                    // patch, and the return keeps both from running.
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
            // The handler runs for every property change, including progress, but acts only once
            // the item's Action has become Apply.
            DeploymentModel deployment = (DeploymentModel)sender;

            // When download progress is complete next step can be executed.
            if (deployment.Action == UpdateItemAction.Apply)
            {
                deployment.PropertyChanged -= ItemPropertyChanged; //In case that the download is retried. To avoid 2 or more events.

                if (WindowParent.ActionType == DialogReturnType.Install)
                {
                    WindowParent.PrepareToStartInstall(deployment);
                    return;
                }
                WindowParent.PrepareToApplyPatch(deployment);
            }
        }

        #region Property Change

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
