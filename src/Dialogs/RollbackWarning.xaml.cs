namespace QuadaRo.Update.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using QuadaRo.Update.Interops;

    /// <summary>
    /// Interaction logic for RollbackWarning.xaml
    /// </summary>
    public partial class RollbackWarning : Window
    {
        /// <summary>
        /// Creates a new instance of <see cref="RollbackWarning"/>
        /// </summary>
        public RollbackWarning()
        {
            // The layout direction depends on the UI culture at construction time.
            this.InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Removes the quit button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND is available only from OnSourceInitialized onward.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            int style = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE);
            // Without the system menu there is no close button, so the user acknowledges the
            // rollback with OK.
            _ = NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_SYSMENU); // again, remove the X
        }
    }
}
