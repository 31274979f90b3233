namespace QuadaRo.Update.Dialogs
{
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for ELWarningWindow.xaml
    /// </summary>
    public partial class ELWarningWindow : Window
    {
        private string _versionFromName;
        
        private string _versionToName;

        /// <summary>
        /// Gets or Sets the Version From Name 
        /// </summary>
        public string VersionFromName
        {
            // This is a plain field, not a dependency property, so WPF receives no change
            // notification on its own.
            get { return _versionFromName; }
            set
            {
                // The field must be stored before UpdateTarget, because the binding re-reads it
                // through this getter.
                _versionFromName = value;
                // The Run binding is refreshed by hand; without this a value set after load would
                // never appear.
                System.Windows.Data.BindingExpressionBase expression =
                       System.Windows.Data.BindingOperations.GetBindingExpressionBase(
                           _rollFrom, Run.TextProperty);
                // The expression is null if the Run has no binding, and then the refresh is
                // skipped.
                expression?.UpdateTarget();
            }
        }

        /// <summary>
        /// Gets or Sets the Version To Name 
        /// </summary>
        public string VersionToName
        {
            get { return _versionToName; }
            set
            {
                _versionToName = value;
                // The same manual refresh as VersionFromName, applied to the _rollTo Run.
                System.Windows.Data.BindingExpressionBase expression =
                       System.Windows.Data.BindingOperations.GetBindingExpressionBase(
                           _rollTo, Run.TextProperty);
                expression?.UpdateTarget();
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ELWarningWindow"/>
        /// </summary>
        public ELWarningWindow()
        {
            this.InitializeComponent();

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        #region Events
        /// <summary>
        /// Continue button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContinueButtonClick(object sender, RoutedEventArgs e)
        {
            // Only Continue returns true; the Cancel button (IsCancel) closes the window with
            // false.
            DialogResult = true;
        }
        #endregion
    }
}
