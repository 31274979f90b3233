/*
 * Asks an update service how close the running version is to expiring, turns the answer into an
 * ExpireState and fills the bound display properties (version, build, dates). CheckStatus makes
 * the service call, then reads per-user registry values under a key built from the base version.
 * The "Days" value holds a snooze date written by the Continue handler, and "UpdateData" holds the
 * date of the last connection-failure warning. GroupID and UserName feed the service call, so set
 * them before calling CheckStatus, whose result is the final ExpireMode. The button handlers
 * record the user's choice in SelectedOption.
 */
namespace QuadaRo.Update.Dialogs
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Interop;
    using QuadaRo.Update.Enums;
    using QuadaRo.Update.Interops;
    using QuadaRo.Update.Service;
    using QuadaRo.Update.Services;
    using QuadaRo.Update.Utils;

    /// <summary>
    /// ExpirationDialog.xaml
    /// </summary>
    public partial class ExpirationDialog : Window
    {
        #region Constants
        /// <summary>
        /// Integer codes the service hands back through the recordType ref argument of CheckStatus;
        /// -1 is also the starting value, so a service that leaves it alone produces no state
        /// change.
        /// </summary>
        private enum RecordType
        {
            UpToDate = -1,
            Expiring = 0,
            Expired = 1,
            Rollback = 2
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the Notify Limit.
        /// </summary>
        public int NotifyLimit
        {
            // Backed by dependency properties so XAML bindings see updates; NotifyLimit defaults
            // to 1 and the string properties default to empty.
            get { return (int)GetValue(NotifyLimitProperty); }
            set { SetValue(NotifyLimitProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Expire State.
        /// </summary>
        public ExpireState ExpireMode
        {
            get { return (ExpireState)GetValue(ExpireStateProperty); }
            set { SetValue(ExpireStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Latest Version Info.
        /// </summary>
        public UpdateInfo LatestInfo
        {
            get { return (UpdateInfo)GetValue(LatestInfoProperty); }
            set { SetValue(LatestInfoProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Current Expiration Date.
        /// </summary>
        public string CurrentExpDate
        {
            get { return (string)GetValue(CurrentExpDateProperty); }
            set { SetValue(CurrentExpDateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Latest Version Name.
        /// </summary>
        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Update Version if applicable
        /// </summary>
        public string Build
        {
            get { return (string)GetValue(BuildProperty); }
            set { SetValue(BuildProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Latest Available Date
        /// </summary>
        public string DateString
        {
            get { return (string)GetValue(DateStringProperty); }
            set { SetValue(DateStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets the group ID
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// Gets or sets the username
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the currently selected option
        /// </summary>
        public ExpireOptionSelected SelectedOption { get; set; }

        /// <summary>
        /// Gets if the current user has selected the beta update option.
        /// </summary>
        public bool IsBetaUser { get; private set; }

        /// <summary>
        /// Notify Limit Property.
        /// </summary>
        public static readonly DependencyProperty NotifyLimitProperty =
            DependencyProperty.Register("NotifyLimit", typeof(int), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Expire State Property.
        /// </summary>
        public static readonly DependencyProperty ExpireStateProperty =
            DependencyProperty.Register("ExpireMode", typeof(ExpireState), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(ExpireState.UpToDate));

        /// <summary>
        /// Latest Version Info Property.
        /// </summary>
        public static readonly DependencyProperty LatestInfoProperty =
            DependencyProperty.Register("LatestInfo", typeof(UpdateInfo), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(new UpdateInfo()));

        /// <summary>
        /// Current Expiration Date Property.
        /// </summary>
        public static readonly DependencyProperty CurrentExpDateProperty =
            DependencyProperty.Register("CurrentExpDate", typeof(string), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Version Property.
        /// </summary>
        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Build Property.
        /// </summary>
        public static readonly DependencyProperty BuildProperty =
            DependencyProperty.Register("Build", typeof(string), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Date String Property.
        /// </summary>
        public static readonly DependencyProperty DateStringProperty =
            DependencyProperty.Register("DateString", typeof(string), typeof(ExpirationDialog),
            new FrameworkPropertyMetadata(""));
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="ExpirationDialog"/>
        /// </summary>
        public ExpirationDialog()
        {
            this.InitializeComponent();

            // An Arabic UI culture flips the whole window to right-to-left layout; the language
            // code is lower-cased before comparing.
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
            // The native handle exists only from this point, so the style change cannot happen in
            // the constructor.
            base.OnSourceInitialized(e);
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            int style = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE);
            // Clearing WS_SYSMENU from the window style hides the title-bar close button and
            // system menu.
            _ = NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_STYLE, style & ~NativeMethods.WS_SYSMENU); // again, remove the X

            // This runs when the native window is created, so a value CheckStatus stored before
            // the dialog was shown is overwritten with false here.
            this.IsBetaUser = false;
        }

        /// <summary>
        /// Check Status
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public ExpireState CheckStatus(IntPtr hWnd)
        {
            try
            {
                FileOperations.Log(LogLevel.Debug, $"Function Called: {MethodInfo.GetCurrentMethod().DeclaringType?.Name}_{MethodInfo.GetCurrentMethod().Name}");
                // Convert.ToInt32 throws on a non-numeric GroupID; that exception reaches the
                // outer catch and is handled like a failed connection.
                ServiceHelper service = new ServiceHelper(ServiceCallerType.Date, Convert.ToInt32(this.GroupID), this.UserName, UpdateHelper.BaseVersion);

                //get the status
                IsBetaUser = service.IsInTestProgram(Convert.ToInt32(GroupID));
                // The service fills both values through ref; if it leaves them unchanged,
                // ExpireMode keeps its current value and no expiration date is shown.
                int? recordType = -1;
                DateTime? expDate = null;

                UpdateInfo latestVersionInfo = service.CheckStatus(UpdateHelper.CurrentVersion, ref recordType, ref expDate);
                if (expDate.HasValue)
                {
                    // Written as month/day/year with no zero padding, whatever the current
                    // culture.
                    this.CurrentExpDate = $"{expDate.Value.Month}/{expDate.Value.Day}/{expDate.Value.Year}";
                }

                // Rollback wins regardless of the patch flag; Expired and Expiring split on
                // IsPatch, and a null result counts as a full version. Any other code, including
                // -1, leaves ExpireMode unchanged.
                if (recordType == (int)RecordType.Rollback)
                {
                    ExpireMode = ExpireState.UpdateRollback;
                }
                else if (recordType == (int)RecordType.Expired)
                {
                    if (latestVersionInfo != null && latestVersionInfo.IsPatch)
                    {
                        ExpireMode = ExpireState.UpdateExpired;
                    }
                    else
                    {
                        ExpireMode = ExpireState.VersionExpired;
                    }
                }
                else if (recordType == (int)RecordType.Expiring)
                {
                    if (latestVersionInfo != null && latestVersionInfo.IsPatch)
                    {
                        ExpireMode = ExpireState.UpdateExpiring;
                    }
                    else
                    {
                        ExpireMode = ExpireState.VersionExpiring;
                    }
                }

                if (latestVersionInfo != null)
                {
                    this.LatestInfo = latestVersionInfo;
                    Version ver = new Version(latestVersionInfo.Version);
                    this.Version = $"Version {ver.Major}.{ver.Minor}";

                    if (latestVersionInfo.IsPatch)
                    {
                        if (latestVersionInfo.UpdateNum == 0)
                        {
                            this.Build = $"Update {ver.Revision}";
                        }
                        else
                        {
                            this.Build = $"Update {latestVersionInfo.UpdateNum}";
                        }
                    }

                    this.DateString = $"{latestVersionInfo.AvailableDate.Month}/{latestVersionInfo.AvailableDate.Day}/{latestVersionInfo.AvailableDate.Year}";
                }

                // Registry errors are caught here so that they are only logged; they neither count
                // as connection failures nor skip ResetConnectionError.
                try
                {
                    string keylocation = $@"Software\QuadaRo Technologies\QuadaRo\Versions\{MajorMinorBranchVersion}\UpdateManager";
                    RegistryHelper helper = new RegistryHelper();
                    if (helper.OpenKey("HKEY_CURRENT_USER", keylocation, true))
                    {
                        // The snooze check only matters when a warning would otherwise be shown.
                        if (this.ExpireMode != ExpireState.UpToDate)
                        {
                            DateTime today = DateTime.Now;
                            DateTime? notifydate = null;
                            // "Days" is written by continuebtn_Click with DateTime.ToString and
                            // read back with Convert.ToDateTime, both in the current culture.
                            object obj = helper.GetValue("Days");
                            if (obj != null)
                            {
                                notifydate = Convert.ToDateTime(obj);
                            }

                            // The warning is suppressed only when expiration is more than 5 whole
                            // days away (TimeSpan.Days truncates, so 5 days 23 hours counts as 5)
                            // and the snooze date is later than this time tomorrow. Example:
                            // expiry 10 days out with a snooze date 7 days out gives UpToDate;
                            // expiry 4 days out keeps the warning.
                            if (expDate.HasValue)
                            {
                                //if expiration is more than 5 days
                                if (expDate.Value.Subtract(today).Days > 5)
                                {
                                    //and they key has been set
                                    if (notifydate.HasValue)
                                    {
                                        // and notify date hasn't passed, go ahead and mark as up to date
                                        if (notifydate > today.AddDays(1))
                                        {
                                            ExpireMode = ExpireState.UpToDate;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Once the service reports up to date, the old snooze date is removed,
                            // so a later expiration is not hidden by it.
                            helper.DeleteValue("Days");
                        }
                    }

                    // Close is called whether or not OpenKey succeeded.
                    helper.Close();
                }
                catch (Exception ex)
                {
                    FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
                }

                // Reached only after a successful service call; clearing "UpdateData" restarts the
                // 30-day connection-warning clock.
                this.ResetConnectionError();
            }
            catch (Exception ex)
            {
                // Any failure in the service call or in parsing its result ends here. ExpireMode
                // keeps whatever was set before the exception and is still returned.
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
                if (this.ShowConnectionError())
                {
                    // The warning is shown modally, with the caller's native window as its owner.
                    ConnectionWarning warning = new ConnectionWarning();
                    WindowInteropHelper wndHelper = new WindowInteropHelper(warning);
                    wndHelper.Owner = hWnd;
                    _ = warning.ShowDialog();
                }
            }

            return this.ExpireMode;
        }

        /// <summary>
        /// Reset Connection Errors
        /// </summary>
        private void ResetConnectionError()
        {
            // Deletes the last-warning marker; failures are only logged, since this runs after a
            // successful check.
            try
			{
                FileOperations.Log(LogLevel.Debug, $"Function Called: {MethodInfo.GetCurrentMethod().DeclaringType?.Name}_{MethodInfo.GetCurrentMethod().Name}");
                    string keylocation = $@"Software\QuadaRo Technologies\QuadaRo\Versions\{MajorMinorBranchVersion}\UpdateManager";
                RegistryHelper helper = new RegistryHelper();
                if (helper.OpenKey("HKEY_CURRENT_USER", keylocation, true))
                {
                    helper.DeleteValue("UpdateData");
                }
                helper.Close();
            }
            catch (Exception ex)
			{
                FileOperations.Log(LogLevel.Error, $"Error Resetting ConnectionError: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Checks if enough time has transpired to display connection error
        /// </summary>
        private bool ShowConnectionError()
        {
            // Throttles connection warnings. The first failure only stores today and returns
            // false. A later failure returns true once at least 30 days separate it from the
            // stored date, in either direction, and it then stores today again. Example: a date
            // stored 30 days ago gives true, 29 days ago gives false. Any exception gives false.
            bool result = false;
            try
            {
                FileOperations.Log(LogLevel.Info, $"Function Called: {MethodInfo.GetCurrentMethod().Name}");
                string keylocation = $@"Software\QuadaRo Technologies\QuadaRo\Versions\{MajorMinorBranchVersion}\UpdateManager";
                RegistryHelper helper = new RegistryHelper();
                if (helper.OpenKey("HKEY_CURRENT_USER", keylocation, true))
                {
                    //last warning date
                    DateTime today = DateTime.Now;
                    DateTime? notifydate = null;
                    object obj = helper.GetValue("UpdateData");
                    if (obj != null)
                    {
                        // The value is stored as a Julian day number (a double) and converted back
                        // through Utility.FromJulianDate.
                        notifydate = Convert.ToDateTime(Utility.FromJulianDate(Convert.ToDouble(obj)));
                    }
                    else
                    {
                        // notifydate stays null on this path, so the failure that creates the
                        // marker never shows the warning.
                        helper.SetValue("UpdateData", Utility.ToJulianDate(today));
                    }

                    if (notifydate.HasValue)
                    {
                        if (Math.Abs(notifydate.Value.Subtract(today).Days) >= 30)
                        {
                            result = true;
                            helper.SetValue("UpdateData", Utility.ToJulianDate(today));
                        }
                    }
                }
                helper.Close();
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error Setting ConnectionError: {ex.Message}\r\nStack: {ex.StackTrace}");
                result = false;
            }

            return result;
        }
        #endregion

        #region Events
        /// <summary>
        /// Goto Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotodownloadbtn_Click(object sender, RoutedEventArgs e)
        {
            // Only records the choice; nothing in this handler sets DialogResult or closes the
            // window.
            this.SelectedOption = ExpireOptionSelected.GotoDownload;
        }

        /// <summary>
        /// Goto Update Manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updatemanagerbtn_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedOption = ExpireOptionSelected.GotoUpdateManager;
        }

        /// <summary>
        /// Continue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void continuebtn_Click(object sender, RoutedEventArgs e)
        {
            // SelectedOption is set before the try block, so a bad snooze entry still leaves
            // Continue selected.
            this.SelectedOption = ExpireOptionSelected.Continue;

            try
            {
                if (this.Notifychk.IsChecked == true)
                {
                    string keylocation = $@"Software\QuadaRo Technologies\QuadaRo\Versions\{MajorMinorBranchVersion}\UpdateManager";
                    RegistryHelper helper = new RegistryHelper();
                    if (helper.OpenKey("HKEY_CURRENT_USER", keylocation, true))
                    {
                        // Snooze date = today at midnight plus the typed number of days, e.g. "7"
                        // gives a date 7 days out. CheckStatus hides warnings while that date is
                        // later than this time tomorrow, so about 6 days. Non-numeric text throws,
                        // the exception is logged and nothing is stored.
                        DateTime notifydate = DateTime.Today.AddDays(Convert.ToInt32(this.NotifyTxt.Text));
                        helper.SetValue("Days", notifydate.ToString());
                    }
                    helper.Close();
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}{Environment.NewLine}Stack: {ex.StackTrace}");
            }
        }
        #endregion

        #region Helper Properties
        private static string MajorMinorBranchVersion
        {
            get
            {
                string major = UpdateHelper.BaseVersion.Substring(0, UpdateHelper.BaseVersion.LastIndexOf('.'));
                major = major.Substring(0, major.LastIndexOf('.'));
                return $"{major}.00";
            }
        }
        #endregion
    }
}
