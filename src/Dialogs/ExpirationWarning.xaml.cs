namespace QuadaRo.Update.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using QuadaRo.Update.Enums;
    using QuadaRo.Update.Interops;

    /// <summary>
    /// Interaction logic for ExpirationWarning.xaml
    /// </summary>
    public partial class ExpirationWarning : Window
    {
        #region Properties
        /// <summary>
        /// Gets or sets the Expire State.
        /// </summary>
        public ExpireState ExpireMode
        {
            // The property is registered under a different name than this wrapper, so XAML
            // bindings on "ExpireMode" resolve through the CLR getter rather than the dependency
            // property name.
            get { return (ExpireState)GetValue(ExpireStateProperty); }
            set { SetValue(ExpireStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Current Expiration Date.
        /// </summary>
        public string CurrentExpDate
        {
            // Also registered under a different name; the XAML binding works through the wrapper,
            // relying on DataContext being this window.
            get { return (string)GetValue(CurrentExpDateProperty); }
            set { SetValue(CurrentExpDateProperty, value); }
        }

        /// <summary>
        /// Expire State Property.
        /// </summary>
        public static readonly DependencyProperty ExpireStateProperty =
            DependencyProperty.Register("TS10ExpireMode", typeof(ExpireState), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(ExpireState.UpToDate));

        /// <summary>
        /// Current Expiration Date Property.
        /// </summary>
        public static readonly DependencyProperty CurrentExpDateProperty =
            DependencyProperty.Register("TS10CurrentExpDate", typeof(string), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(""));
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="ExpirationWarning"/> class.
        /// </summary>
        public ExpirationWarning()
        {
            // Bindings in this window have no ElementName, so they depend on the DataContext
            // assignment below.
            this.InitializeComponent();
            
            // With DataContext set to the window itself, the visibility trigger and the date Run
            // bind to this window's own properties.
            this.DataContext = this;

            // Only Arabic switches to right-to-left.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes the quit button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle is valid only after base.OnSourceInitialized has created the HWND.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            int style = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE);
            // Removing WS_SYSMENU hides the close button, so the dialog can only be closed through
            // OK.
            _ = NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_SYSMENU); // again, remove the X
        }
        #endregion
    }
}
