/*
 * Works out which update a Windows Installer product should be offered or given, from the
 * installed product, its installed patches, patch files downloaded to a local folder, and a server
 * query. The constructor resolves folders from the product's cached package and checks that the
 * product package or the base install.msi exists. It then reads the product name and base version
 * and loads the installed patches into InstalledUpdates, keyed by sequence Version so that the
 * last key is the newest. CheckLatestUpdates rescans downloads through GetApplicableLocalPatch,
 * GetLargestDownloadedUpdate and GetDownloadedUpdates, and weighs the newest download against the
 * server list. Installed patches are loaded once and then cached, while both download dictionaries
 * are cleared and refilled on every scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using QuadaRo.Update.Enums;
using QuadaRo.Update.IniInfo;
using QuadaRo.Update.Properties;
using QuadaRo.Update.Service;
using QuadaRo.Update.Services;
using TsShareNet;
using View = Microsoft.Deployment.WindowsInstaller.View;

namespace QuadaRo.Update.Utils
{
    using File = System.IO.File;

    /// <summary>
    /// Holds the installer state of one product code, filled by the constructor and read through
    /// the properties and query methods below.
    /// </summary>
    public class InstallerEx
    {
        /// <summary>
        /// Names of rows in the MSI Property table, read by GetProductProperty and
        /// GetPropertyFromBaseMSI.
        /// </summary>
        private const string FieldProductName = "TS_PROP_SHORTPRODUCTNAME";
        private const string FieldBaseVersion = "TS_PROP_THIS_VERSION";
        /// <summary>
        /// Keys into the package's directory path map, resolved by GetPathFromBaseInstaller.
        /// </summary>
        private const string FieldPatchInstallFolder = "TS_DATA_VERSIONED_PATCHES";
        private const string FieldBaseFolder = "TS_DATA_VERSIONED_INSTALL";
        /// <summary>
        /// Relative fallback for LogsFolder, so it depends on the process working directory.
        /// </summary>
        private const string CurrentFolder = ".\\";

        /// <summary>
        /// Filled only by GetDownloadedUpdates, which clears it first; DownloadedUpdates hands out
        /// this same instance.
        /// </summary>
        private readonly SortedDictionary<Version, MSPFileInfo> _downloadedUpdates =
            new SortedDictionary<Version, MSPFileInfo>();

        /// <summary>
        /// Created on the first GetDownloadedPatches call and cleared on each later call, so a
        /// reference returned earlier changes with every rescan.
        /// </summary>
        private SortedDictionary<Version, MSPFileInfo> _downloadedPatches;
        /// <summary>
        /// Null until GetInstalledUpdates first runs; after that it is never reloaded, only added
        /// to by the constructor.
        /// </summary>
        private SortedDictionary<Version, MSPFileInfo> _installedUpdates;
        private MSPFileInfo _baseBuild;
        /// <summary>
        /// Newest usable download from the last GetApplicableLocalPatch call; CheckLatestUpdates
        /// reads it right after setting it.
        /// </summary>
        private MSPFileInfo _largestDldUpdate;
        private string _sShortVersionString;

        /// <summary>
        /// Paths must be resolved before CheckCriticalError, because it tests
        /// BaseInstallerFullName. After a critical error the constructor returns early, leaving
        /// ProductName, BaseVersion and CurrentVersion null, CurrentUpdateNum at 0 and
        /// InstalledUpdates null.
        /// </summary>
        public InstallerEx(string sProductCode)
        {
            IsRebaseBuild = false;
            IsCriticalError = false;

            ProductCode = sProductCode;
            BaseInstallerName = "install.msi";
            LogsFolder = GetLogsFolder();
            ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
            PatchingIniFolder = QuadaRoEnvironment.GetFolderPath(SpecialFolder.CommonPatchingFolder);
            PatchingIniPath = Path.Combine(PatchingIniFolder, "Patching.ini");

            // The base install folder is only looked up and not created; the patch folder is
            // created if missing. Either path is an empty string when the lookup fails.
            QuadaRoBaseInstallerPath = GetPathFromBaseInstaller(FieldBaseFolder, false);
            PatchInstallFolder = GetPathFromBaseInstaller(FieldPatchInstallFolder);
            // With an empty base path this is just "install.msi"; CheckCriticalError then calls
            // IsProductInstalled, whose SetMissingDefaultPaths replaces it with a default path
            // built from the product version.
            BaseInstallerFullName = Path.Combine(QuadaRoBaseInstallerPath, BaseInstallerName);

            if (CheckCriticalError())
            {
                return;
            }

            ProductName = GetProductProperty(FieldProductName);
            // CurrentVersion starts at the base version and -1 marks an unknown update number.
            // GetInstalledUpdates overwrites both when patches are found, and can also raise
            // BaseVersion.
            BaseVersion = GetPropertyFromBaseMSI(FieldBaseVersion);
            CurrentVersion = BaseVersion;
            CurrentUpdateNum = -1;

            GetInstalledUpdates(ProductCode);

            // checking if base build is registered as update, if build is installed from services
            MSPFileInfo baseBuild = GetBaseBuild(ProductCode);
            if (!IsCriticalError && baseBuild != null && baseBuild.Sequence != null &&
                !InstalledUpdates.ContainsKey(baseBuild.Sequence))
            {
                // With no installed patches, the base build alone counts as update 0. It is added
                // after GetInstalledUpdates has set CurrentVersion, so it never changes
                // CurrentVersion even when its sequence is the highest key.
                if (InstalledUpdates.Count == 0)
                {
                    CurrentUpdateNum = 0;
                }

                InstalledUpdates.Add(baseBuild.Sequence, baseBuild);
            }
        }


        public string ProductCode { get; private set; }

        public string QuadaRoBaseInstallerPath { get; private set; }

        public string WindowsBaseInstallerPath { get; private set; }

        public string BaseInstallerName { get; private set; }

        public string BaseInstallerFullName { get; private set; }

        public string ProductName { get; private set; }

        /// <summary>
        /// Version of the patch with the highest sequence at load time, or BaseVersion when none is
        /// installed.
        /// </summary>
        public string CurrentVersion { get; private set; }

        public int CurrentUpdateNum { get; private set; }

        public string BaseVersion { get; private set; }

        public string PatchInstallFolder { get; private set; }

        public string LogsFolder { get; private set; }

        public string ProgramFolder { get; private set; }

        public string PatchingIniFolder { get; private set; }

        public string PatchingIniPath { get; private set; }

        /// <summary>
        /// True when the highest-sequence installed patch is a rebased build.
        /// </summary>
        public bool IsRebaseBuild { get; private set; }

        /// <summary>
        /// Returns the live cached dictionary, so callers see the base build entry the constructor
        /// adds.
        /// </summary>
        public SortedDictionary<Version, MSPFileInfo> InstalledUpdates
        {
            get
            {
                return _installedUpdates;
            }
        }

        public SortedDictionary<Version, MSPFileInfo> DownloadedUpdates
        {
            get
            {
                return _downloadedUpdates;
            }
        }

        public bool IsCurrentBuildBad { get; set; }
        /// <summary>
        /// Set only by CheckCriticalError in this class; once true it is never reset here.
        /// </summary>
        public bool IsCriticalError { get; set; }


        /// <summary>
        /// Records a patch in the per-user Updates.ini, passing the patch version together with the
        /// update's base build and version to IniFile.Write. An empty file is created first so the
        /// ini writer has a file to open. Write errors are logged and swallowed, but errors
        /// creating the folder or file propagate to the caller.
        /// </summary>
        public void CreateRebaseRecord(MSPFileInfo msp, UpdateInfo ui)
        {
            FileOperations.Log(LogLevel.Info, string.Format("Function Called: {0}", MethodInfo.GetCurrentMethod().Name));

            string folderPath = Path.Combine(QuadaRoEnvironment.GetFolderPath(SpecialFolder.UserSettings), "Updates");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            string filePath = Path.Combine(folderPath, "Updates.ini");
            if (!File.Exists(filePath))
            {
                File.Create(filePath).Close();
            }

            IniFile iniFile = new IniFile(filePath);
            try
            {
                iniFile.Write(msp.Version.ToString(), ui.BaseBuild, ui.Version);
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error,
                    string.Format("Function Called: {0}", MethodInfo.GetCurrentMethod().Name) +
                    string.Format("{0}Error: {1}", Environment.NewLine, e.Message));
            }
        }

        /// <summary>
        /// Copies PatchInstaller.exe, the two deployment libraries it needs and its satellite
        /// resource for the current UI culture into PatchInstallFolder, overwriting existing files.
        /// The first failing copy stops the rest, is logged and makes the result false; files
        /// already copied stay in place.
        /// </summary>
        public bool CopyInstaller()
        {
            var isSuccess = false;
            try
            {
                string srcFile = Path.Combine(ProgramFolder, "PatchInstaller.exe");
                string destFile = Path.Combine(PatchInstallFolder, "PatchInstaller.exe");
                File.Copy(srcFile, destFile, true);

                FileOperations.Log(LogLevel.Debug,
                    String.Format("CopyInstaller: Cur Path: {0}{1}New Path: {2}", srcFile, Environment.NewLine,
                        destFile));

                string srcMsi = Path.Combine(ProgramFolder, "Microsoft.Deployment.WindowsInstaller.dll");
                string destMsi = Path.Combine(PatchInstallFolder, "Microsoft.Deployment.WindowsInstaller.dll");
                File.Copy(srcMsi, destMsi, true);

                string srcMsiPackage = Path.Combine(ProgramFolder, "Microsoft.Deployment.WindowsInstaller.Package.dll");
                string destMsiPackage = Path.Combine(PatchInstallFolder,
                    "Microsoft.Deployment.WindowsInstaller.Package.dll");
                File.Copy(srcMsiPackage, destMsiPackage, true);

                string uiCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // Chinese cultures need the script-specific folder name: the Windows name "CHS"
                // maps to zh-Hans and any other Chinese variant to zh-Hant.
                if (uiCulture.ToLower() == "zh") // this should be only for TL Desktop
                {
                    uiCulture = Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName == "CHS"
                        ? "zh-Hans"
                        : "zh-Hant";
                }
                // For other languages, e.g. fr-FR gives "fr", so
                // ProgramFolder\fr\PatchInstaller.resources.dll is copied to
                // PatchInstallFolder\fr\, creating that subfolder first.
                if (uiCulture.ToLower() != "en") // no need for 'en' resource files (-->default)
                {
                    string srcRes = Path.Combine(Path.Combine(ProgramFolder, uiCulture),
                        "PatchInstaller.resources.dll");
                    string destResFolder = Path.Combine(PatchInstallFolder, uiCulture);
                    Directory.CreateDirectory(destResFolder); // create the culture sub-folder
                    destResFolder = Path.Combine(destResFolder, "PatchInstaller.resources.dll");
                    File.Copy(srcRes, destResFolder, true);
                }

                isSuccess = true;
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }

            return isSuccess;
        }

        /// <summary>
        /// Adds braces to a bare product code, so "ABC-…" becomes "{ABC-…}", and searches every
        /// user context. The first match's cached package path goes into spath and fills any
        /// missing default folders from its version. When nothing matches, spath is left unchanged
        /// and the result is false.
        /// </summary>
        public bool IsProductInstalled(string productCode, ref string spath)
        {
            var isInstalled = false;
            IEnumerable<ProductInstallation> products =
                ProductInstallation.GetProducts(productCode.StartsWith("{")
                    ? productCode
                    : @"{" + productCode + @"}", null, UserContexts.All);

            if (products != null && products.Count() > 0)
            {
                ProductInstallation firstProduct = products.First();
                spath = firstProduct.LocalPackage;
                SetMissingDefaultPaths(firstProduct.ProductVersion);
                isInstalled = true;
            }
            return isInstalled;
        }
        private void SetMissingDefaultPaths(Version vCurrentVersion)
        {
            _sShortVersionString = vCurrentVersion.ToString(2) + ".00";

            //If base folder path is not recorded then get it from common application data
            if (string.IsNullOrEmpty(QuadaRoBaseInstallerPath))
            {
                string sVersionString = @"QuadaRo Technologies\QuadaRo\Versions\" + _sShortVersionString +
                                        @"\Install";

                QuadaRoBaseInstallerPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), sVersionString);
                BaseInstallerFullName = Path.Combine(QuadaRoBaseInstallerPath, BaseInstallerName);
            }

            if (string.IsNullOrEmpty(PatchInstallFolder))
            {
                string sVersionString = @"QuadaRo Technologies\QuadaRo\Versions\" + _sShortVersionString +
                                        @"\Patches";

                PatchInstallFolder =
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        sVersionString);
            }
        }
        /// <summary>
        /// Treated as critical only when neither the product's cached package nor the base
        /// installer file exists; File.Exists is false for the null path left when the product is
        /// not found. The warning box is modal and blocks the constructor until the user dismisses
        /// it.
        /// </summary>
        private bool CheckCriticalError()
        {
            string sProductPath = null;
            IsProductInstalled(ProductCode, ref sProductPath);
            bool isProductFound = File.Exists(sProductPath);

            bool isBaseInstallerFound = File.Exists(BaseInstallerFullName);

            if (!isProductFound && !isBaseInstallerFound)
            {
                MessageBox.Show(
                    string.Format(UiStrings.UpdateManager_Installer_CriticalError, Environment.NewLine,
                        Environment.NewLine),
                    UiStrings.UpdateManager_Installer_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                IsCriticalError = true;
            }

            return IsCriticalError;
        }

        /// <summary>
        /// Rebuilds the patch list from PatchInstallFolder: .msp files are read directly, while
        /// .exe files are used only when their lower-cased file name is a key in exePatches, so
        /// those keys must be lower case. Files whose sequence is already installed, or whose RTM
        /// build differs from basebuild, are skipped. A file that fails to parse, or whose sequence
        /// is already listed, throws inside the try and is logged and skipped.
        /// </summary>
        public SortedDictionary<Version, MSPFileInfo> GetDownloadedPatches(string productCode, int basebuild,
            Dictionary<string, UpdateInfo> exePatches)
        {
            if (_downloadedPatches == null)
            {
                _downloadedPatches = new SortedDictionary<Version, MSPFileInfo>();
            }

            _downloadedPatches.Clear();

            foreach (string file in Directory.GetFiles(PatchInstallFolder))
            {
                string ext = Path.GetExtension(file)
                    .ToLowerInvariant();
                string filename = Path.GetFileName(file)
                    .ToLowerInvariant();

                try
                {
                    MSPFileInfo fileInfo = null;
                    if (ext.EndsWith("msp"))
                    {
                        fileInfo = new MSPFileInfo(file);
                    }
                    else if (ext.EndsWith("exe") && exePatches.ContainsKey(filename))
                    {
                        fileInfo = new MSPFileInfo(file, exePatches[filename]);
                    }
                    else
                    {
                        continue;
                    }

                    //If patch file is already installed skip it
                    if (_installedUpdates != null && _installedUpdates.ContainsKey(fileInfo.Sequence))
                    {
                        continue;
                    }

                    if (fileInfo.RTMBuild == basebuild)      // Is RtmBuild the same as basebuild
                    {
                        _downloadedPatches.Add(fileInfo.Sequence, fileInfo);
                    }
                }
                catch (Exception e)
                {
                    FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                }
            }

            return _downloadedPatches;
        }

        /// <summary>
        /// Installed patches load only on the first call; downloads are rescanned every time, and
        /// the result is also kept in _largestDldUpdate.
        /// </summary>
        public MSPFileInfo GetApplicableLocalPatch(string productCode, int rtmBuild)
        {
            GetInstalledUpdates(productCode);
            _largestDldUpdate = GetLargestDownloadedUpdate(productCode, rtmBuild);
            return _largestDldUpdate;
        }

        /// <summary>
        /// Returns the server update list and a local patch, either of which may be null.
        /// productCode must parse as a Guid, otherwise a FormatException reaches the caller. Server
        /// entries whose GUID equals the product code are removed, and an emptied list becomes
        /// null.
        /// </summary>
        public KeyValuePair<List<UpdateInfo>, MSPFileInfo> CheckLatestUpdates(string productCode, string groupId, string userName, string baseVersion, string currentVersion, int rtmBuild)
        {
            Guid productCodeGuid = new Guid(productCode);

            GetApplicableLocalPatch(productCode, rtmBuild);
            IniFile pInfo = new IniFile(PatchingIniPath);
            bool hideUpdatesAfterPatch = pInfo.GetBoolean("Patching", "HideUpdatesAfterPatch");
            ServiceHelper serviceHelper = new ServiceHelper(Constants.ProductId, System.Convert.ToInt32(groupId),
                                                    userName, baseVersion);
            List<UpdateInfo> updateInfos = serviceHelper.GetLatestPatches(currentVersion);

            if (updateInfos != null)
            {
                updateInfos = updateInfos.Where(ui => new Guid(ui.GUID) != productCodeGuid)
                                         .ToList();

                if (updateInfos.Count == 0)
                {
                    updateInfos = null;
                }
            }

            // if hide updates feature is active hide the updates that have more revision that currentVersion revision less 1
            if (hideUpdatesAfterPatch && updateInfos != null)
            {
                var cv = new Version(currentVersion);
                var maxVisibleVersion = new Version(cv.Major, cv.Minor, cv.Build, Math.Max(0, cv.Revision - 1));

                updateInfos = updateInfos.Where(ui => new Version(ui.Version) <= maxVisibleVersion)
                                         .ToList();

                if (updateInfos.Count == 0)
                {
                    updateInfos = null;
                }
            }

            Version serverUpdatesLatestSequence = null;
            if (updateInfos != null)
            {
                // The first entry is taken as the server's newest, since the list is not re-sorted
                // here. A patch is compared by its sequence number and a full build by its base
                // build.
                if (updateInfos[0].IsPatch)
                {
                    serverUpdatesLatestSequence = new Version(updateInfos[0].SequenceNo);
                }
                else
                {
                    serverUpdatesLatestSequence = new Version(updateInfos[0].BaseBuild);
                }

                // A local download newer than anything the server offers takes precedence, so the
                // server list is dropped and the download is offered alone.
                if (_largestDldUpdate != null && serverUpdatesLatestSequence < _largestDldUpdate.Sequence)
                {
                    updateInfos = null;
                }
            }

            MSPFileInfo localPatchToInstall = null;
            if (serverUpdatesLatestSequence != null)
            {
                localPatchToInstall = _largestDldUpdate;
                // The local download is offered, alongside the server list or in its place, only
                // when it is not older than the server's newest entry.
                if (localPatchToInstall != null)
                {
                    if (localPatchToInstall.Sequence < serverUpdatesLatestSequence)
                    {
                        localPatchToInstall = null;
                    }
                }
            }

            return new KeyValuePair<List<UpdateInfo>, MSPFileInfo>(updateInfos, localPatchToInstall);
        }

        /// <summary>
        /// Runs the query only while the cache is null, reading patches in every state and user
        /// context. Patches without a cached local package are skipped, and a patch that fails to
        /// parse is logged and left out.
        /// </summary>
        private void GetInstalledUpdates(string productCode)
        {
            if (_installedUpdates == null)
            {
                _installedUpdates = new SortedDictionary<Version, MSPFileInfo>();
                IEnumerable<PatchInstallation> pis = PatchInstallation.GetPatches(null, productCode, null, UserContexts.All, PatchStates.All);

                foreach (var patch in pis.ToArray())
                {
                    string filePath = patch.LocalPackage;

                    if (string.IsNullOrEmpty(filePath))
                    {
                        continue;
                    }

                    try
                    {
                        var info = new MSPFileInfo(filePath);
                        // A rebased patch sets BaseVersion to its own version; any other patch
                        // raises BaseVersion to its full base version only when that is newer.
                        if (info.IsRebased)
                        {
                            BaseVersion = info.Version;
                        }
                        else if (info.FullBaseVersion != null && new Version(BaseVersion) < new Version(info.FullBaseVersion))
                        {
                            BaseVersion = info.FullBaseVersion;
                        }

                        // Sorted insert by sequence; a second patch with the same sequence throws
                        // and is logged, so only the first is kept.
                        _installedUpdates.Add(info.Sequence, info);
                    }
                    catch (Exception e)
                    {
                        FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                    }
                }

                if (InstalledUpdates.Count > 0)
                {
                    MSPFileInfo lastMsi = InstalledUpdates.ElementAt(InstalledUpdates.Count - 1).Value;

                    if (lastMsi != null)
                    {
                        CurrentVersion = lastMsi.Version;
                        IsRebaseBuild = lastMsi.IsRebased;

                        if (lastMsi.UpdateNum == 0)
                        {
                            var version = new Version(lastMsi.Version);
                            CurrentUpdateNum = version.Revision;
                        }
                        else
                        {
                            CurrentUpdateNum = lastMsi.UpdateNum;
                        }
                    }
                }
            }
        }

        private void GetDownloadedUpdates(int rtmBuild)
        {
            _downloadedUpdates.Clear();

            foreach (string file in Directory.GetFiles(PatchInstallFolder))
            {
                string ext = Path.GetExtension(file)
                    .ToLowerInvariant();
                if (ext.EndsWith("exe"))
                {
                    string fileName = Path.GetFileNameWithoutExtension(file)
                        .ToLowerInvariant();
                    if (Regex.IsMatch(fileName, @"^\d+"))
                    {
                        try
                        {
                            var sequence = new Version(fileName);
                            string content =
                                File.ReadAllText(Path.Combine(PatchInstallFolder, "AvailableUpdates.xml"));
                            var updates = AvailableUpdatesXmlHelper.DeserializeObject<PlatformUpdates>(content);
                            if (updates != null && updates.ServerUpdate.Update != null && sequence == new Version(updates.ServerUpdate.Update.SequenceNo))
                            {
                                var info = new MSPFileInfo(file, updates.ServerUpdate.Update);
                                _downloadedUpdates.Add(sequence, info);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (ext.EndsWith("msp"))
                {
                    // An .msp is kept only when its sequence is not installed and its RTM build
                    // matches; parse errors and duplicate sequences are logged and skipped.
                    try
                    {
                        var info = new MSPFileInfo(file);

                        //If patch file is already installed skip it
                        if (_installedUpdates != null && _installedUpdates.ContainsKey(info.Sequence))
                        {
                            continue;
                        }

                        if (info.RTMBuild == rtmBuild)
                        {
                            _downloadedUpdates.Add(info.Sequence, info);
                        }
                    }
                    catch (Exception e)
                    {
                        FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                    }
                }
            }
        }

        private MSPFileInfo GetLargestDownloadedUpdate(string productCode, int rtmBuild)
        {
            GetDownloadedUpdates(rtmBuild);

            if (_downloadedUpdates.Count > 0)
            {
                Version lastInstalledPatch = _installedUpdates.Keys.LastOrDefault();
                Version lastDldPatch = _downloadedUpdates.Keys.Last();
                if (lastInstalledPatch == null || lastDldPatch > lastInstalledPatch)
                {
                    return _downloadedUpdates[lastDldPatch];
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the installed product's cached package as a patch description and caches it. When
        /// the product is not found the result is null and the lookup is retried on the next call.
        /// </summary>
        private MSPFileInfo GetBaseBuild(string productCode)
        {
            if (_baseBuild == null)
            {
                string path = null;
                if (IsProductInstalled(productCode, ref path))
                {
                    _baseBuild = new MSPFileInfo(path);
                }
            }
            return _baseBuild;
        }

        /// <summary>
        /// Uses the patch logs folder only if it already exists on disk; otherwise it falls back to
        /// the relative current folder.
        /// </summary>
        private string GetLogsFolder()
        {
            string sLogFolderPath = CurrentFolder;

            string sNewLocFolderPath = QuadaRoEnvironment.GetFolderPath(SpecialFolder.PatchLogsFolder);
            
            if (System.IO.Directory.Exists(sNewLocFolderPath))
            {
                sLogFolderPath = sNewLocFolderPath;
            }

            return sLogFolderPath;
        }
        /// <summary>
        /// Opens the installed product's cached package with installer UI suppressed, builds its
        /// directory map and looks up pathName. The target path is joined to CommonApplicationData,
        /// and a rooted target path replaces that prefix entirely. Any failure, including an
        /// unknown key, is logged and returns an empty string, which callers treat as "not found".
        /// </summary>
        private string GetPathFromBaseInstaller(string pathName, bool bCreateFolder = true)
        {
            string sPath = "";
            try
            {
                Installer.SetInternalUI(InstallUIOptions.Silent);
                ProductInstallation pInfo = new ProductInstallation(ProductCode);
                string sInstallerPath = pInfo.LocalPackage;
                using (Session session = Installer.OpenPackage(sInstallerPath, true))
                {
                    InstallPathMap pathMap = InstallPathMap.BuildDirectoryPathMap(session.Database, false);
                    InstallPath installPath = pathMap[pathName];
                    string sTargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        installPath.TargetPath);

                    if (bCreateFolder && !Directory.Exists(sTargetPath))
                    {
                        Directory.CreateDirectory(sTargetPath);
                    }

                    sPath = sTargetPath;
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            return sPath;
        }
        /// <summary>
        /// Rejects any base installer path whose extension is not .msi, including one with no
        /// extension, by throwing into its own catch. It then reads the Value column, field 2, of
        /// the matching Property row. A missing row or file is logged and returns null.
        /// </summary>
        private string GetPropertyFromBaseMSI(string property)
        {
            string val = null;
            try
            {
                string fileExt = Path.GetExtension(BaseInstallerFullName);
                
                if (fileExt != null && !fileExt.EndsWith("msi", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(UiStrings.ErrorBaseInstallerNotFound);
                }

                Installer.SetInternalUI(InstallUIOptions.Silent);
                using (Session session = Installer.OpenPackage(BaseInstallerFullName, true))
                {
                    string sql = "SELECT * FROM `Property` WHERE `Property`=?";
                    using (View view = session.Database.OpenView(sql))
                    {
                        view.Execute(new Record(property));
                        val = view.Fetch().GetString(2);
                        view.Close();
                    }
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            return val;
        }

        /// <summary>
        /// Same query as GetPropertyFromBaseMSI, but against the installed product opened by
        /// ProductCode, so it reflects the installed state and not the base package on disk.
        /// </summary>
        private string GetProductProperty(string property)
        {
            string val = null;
            try
            {
                Installer.SetInternalUI(InstallUIOptions.Silent);
                using (Session session = Installer.OpenProduct(ProductCode))
                {
                    string sql = "SELECT * FROM `Property` WHERE `Property`=?";
                    using (View view = session.Database.OpenView(sql))
                    {
                        view.Execute(new Record(property));
                        val = view.Fetch().GetString(2);
                        view.Close();
                    }
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            return val;
        }
    }
}
