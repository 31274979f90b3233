namespace QuadaRo.Update.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for BackupPromptWindow.xaml
    /// </summary>
    public partial class BackupPromptWindow : Window
    {
        #region Properties
        /// <summary>
        /// Gets or sets the Desktops Path
        /// </summary>
        public string DesktopsPath
        {
            // The XAML reads this through an ElementName binding, so the text updates whenever it
            // is set; until then the registered default path is shown.
            get { return (string)GetValue(DesktopsPathProperty); }
            set { SetValue(DesktopsPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the My Workspaces Path
        /// </summary>
        public string WorkspacesPath
        {
            get { return (string)GetValue(WorkspacesPathProperty); }
            set { SetValue(WorkspacesPathProperty, value); }
        }

        /// <summary>
        /// Gets if preferences should be launched
        /// </summary>
        public bool LaunchPreferences { get; private set; }

        /// <summary>
        /// The desktops path dependency property
        /// </summary>
        public static readonly DependencyProperty DesktopsPathProperty =
            DependencyProperty.Register("DesktopsPath", typeof(string), typeof(BackupPromptWindow),
                new FrameworkPropertyMetadata(@"...\QuadaRo 8.8\Desktops"));

        /// <summary>
        /// The workspaces path dependency property
        /// </summary>
        public static readonly DependencyProperty WorkspacesPathProperty =
            DependencyProperty.Register("WorkspacesPath", typeof(string), typeof(BackupPromptWindow),
                new FrameworkPropertyMetadata(@"...\QuadaRo 8.8\MyWork"));
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="BackupPromptWindow"/>
        /// </summary>
        public BackupPromptWindow()
        {
            // InitializeComponent must run first so that the window exists before FlowDirection is
            // set on it.
            this.InitializeComponent();
            // Only Arabic UI cultures switch to right-to-left layout; every other language keeps
            // the default.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            // Starts false so that closing through Continue means "do not open preferences".
            this.LaunchPreferences = false;
        }
        #endregion

        #region Events
        /// <summary>
        /// Continue button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Continue_Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }

        /// <summary>
        /// Desktops path hyperlink clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The hyperlink also ends the dialog with true, so callers must read LaunchPreferences
            // to tell it apart from Continue.
            this.LaunchPreferences = true;
            DialogResult = true;
        }
        #endregion
    }
}
