/*
 * Shared constants: window class strings, names of executables and support files, names of update
 * data files, a mutex name, a job description prefix, registry and folder path fragments, and
 * update manager settings.
 */
namespace QuadaRo.Update.Utils
{
    /// <summary>
    /// Every member is const, so C# copies each value into the code that uses it when that code is
    /// compiled, and changing a value means rebuilding those callers too.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Each entry pairs an executable name with a common suffix, and the debug entry differs
        /// only by the D in the executable name.
        /// </summary>
        public const string PLATFORM_CLASS = "ORPLAT.EXE QUADARO";
        public const string PLATFORM_CLASS_DEBUG = "ORPLATD.EXE QUADARO";
        public const string TSDEV_CLASS = "TSDEV.EXE QUADARO";

        public const string TICKER_CLASS = "TSTickerWndClass";

        public const string UManager = "UpdateViewer.exe";
        public const string INSTALLER = "PatchInstaller.exe";
        public const string PatchDownloaderName = "PatchDownloader.exe";
        public const string INSTALLER_SUPPORT = "Microsoft.Deployment.WindowsInstaller.dll";
        public const string WinInstPackage = "Microsoft.Deployment.WindowsInstaller.Package.dll";
        public const string INSTALLER_RESOURCES = "PatchInstaller.resources.dll";
        public const string PATCHING_INI = "Patching.ini";
        public const string REGISTER_INI = "Register.ini";
        public const string BITS_LOG = "Bits.log";
        public const string InstallerLogFile = "Updates.log";

        public const string AVAILABLE_UPDATES_XML = "AvailableUpdates.xml";
        public const string UPDATES_GUIDS_XML = "ServiceGuids.xml";
        /// <summary>
        /// A fixed prefix followed by a GUID in braces, which makes a clash with names other
        /// programs use unlikely.
        /// </summary>
        public const string AVAILABLE_UPDATES_MUTEX = "Patches_{3A10FCE4-E094-423e-9613-F556799BBE43}";

        public const string BITS_DESCRIPTION_PREFIX = "TS_{3FE62434-C47D-44eb-B860-243E13FF5426}"; // prefix for job description

        // Versions Registry key path
        public const string tsPath1 = "QuadaRo Technologies";
        public const string tsPath2 = "QuadaRo";
        public const string tsConfigini = "tsconfig.ini";
        public const string Key_Current = "HKEY_CURRENT_USER";
        public const string Key_LocalMachine = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Regular string literals need the doubled backslashes; Key_Versions has no hive at the
        /// start, while AppDataVersionPath ends with a separator so a name can be appended
        /// directly.
        /// </summary>
        public const string Key_Versions = "Software\\QuadaRo Technologies\\QuadaRo\\Versions";
        public const string AppDataVersionPath = "QuadaRo Technologies\\QuadaRo\\Versions\\";
        /// <summary>
        /// Both begin with a backslash, so they join onto a folder path that has no trailing
        /// separator.
        /// </summary>
        public const string TsBaseInstallFolder = "\\Install";
        public const string TsPatchFolder = "\\Patches";

        // update manager
        public const string Key_UpdateManager = "UpdateManager";
        public const string Value_Days = "Days";
        public const string ConnectionStatus = "UpdateData";
        public const int ConnectionStatusDays = 30;
        public const int EXPIREDAYS = 5;
        public const string DefaultTSUri = "http://www.vendor.example";

        public const string BetaJoiningURL = "https://www.vendor.example/Support/BetaProgram/Overview.aspx";

        // for 64 bit OS's and 32 bit Application.
        public const string Key_Versions64 = "Software\\Wow6432Node\\QuadaRo Technologies\\QuadaRo\\Versions";

        // common
        public const string Key_Common = "\\Common";

        public const int ProductId = 10;
        /// <summary>
        /// Bare names with no separators, to be combined with a per-user base folder.
        /// </summary>
        public const string PerUserPublicUpdateFolder = "Updates";
        public const string PerUserPublicUpdateFile = "Updates.ini";

    }

}
