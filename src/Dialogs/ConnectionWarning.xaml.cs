namespace QuadaRo.Update.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using QuadaRo.Update.Interops;

    /// <summary>
    /// Interaction logic for ConnectionWarning.xaml
    /// </summary>
    public partial class ConnectionWarning : Window
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConnectionWarning"/>
        /// </summary>
        public ConnectionWarning()
        {
            // The layout direction is set once here; changing the UI culture later has no effect
            // on an open window.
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
            // The native handle exists only once the source is initialized, which is why this is
            // done here and not in the constructor.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            int style = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE);
            // Clearing WS_SYSMENU removes the caption's close button and system menu, leaving the
            // OK button (also the cancel button) as the way out.
            _ = NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_SYSMENU); // again, remove the X
        }
    }
}
