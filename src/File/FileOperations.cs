/*
 * Locates and caches per-user folders for patches, installs and logs, reads Windows Installer
 * product and patch data, and writes update metadata into patch files and small XML state files.
 * Folder lookups open the installed product through Windows Installer, resolve named entries of
 * its directory table, root them under the roaming application data folder and keep the result in
 * static fields, so later calls skip the installer. GetPatchInstallFolder also fills the common
 * installs cache, so GetCommonInstallsFolder may return without opening the product. Initialize
 * fills PatchInstallFolder and LogsFolder, and callers set ProgramFolder, before the copy and
 * launch methods run. Most methods catch every exception and return null, false or ".\\" instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Package = Microsoft.Deployment.WindowsInstaller.Package;
using Microsoft.Win32;
using QuadaRo.Update.Utils;
using QuadaRo.Update.Services;
using System.ServiceModel;
using System.Xml.Linq;
using QuadaRo.Update.Bits;
using System.Diagnostics;
using QuadaRo.Update.Error;
using FileAttributes = System.IO.FileAttributes;

namespace QuadaRo.Update.File
{
    /// <summary>
    /// Every cache below is a static field shared by all callers in the process; once filled, none
    /// is reset except downloadedPatches, which is cleared on each GetDownloadedPatches call.
    /// </summary>
    static class FileOperations
    {
        /// <summary>
        /// Relative fallback returned by GetLogsFolder and GetInstallDownloadFolder when no real
        /// folder is found; it resolves against the process working directory, not the program
        /// folder.
        /// </summary>
        private const string CurrentFolder = ".\\";
        static string slogfolder;
        /// <summary>
        /// Only Initialize sets this, so it stays null until Initialize has run.
        /// </summary>
        public static string LogsFolder
        {
            get { return slogfolder; }
            private set { slogfolder = value; }
        }

        static string spatchinstallfolder;
        public static string PatchInstallFolder
        {
            get { return spatchinstallfolder; }
            private set { spatchinstallfolder = value; }
        }

        static string sprogramfolder;
        /// <summary>
        /// Callers must set this before CopyInstaller or LaunchUpdateManagerApp, which combine it
        /// with file names; nothing in this class assigns it.
        /// </summary>
        public static string ProgramFolder
        {
            get { return sprogramfolder; }
            set { sprogramfolder = value; }
        }

        /// <param name="productcode">List the current QuadaRo client version for this PC.  Format:  {CD73E9BB-550A-4b97-ADA5-C960421FC899}  The {} are necessary.  </param>
        public static void Initialize(
            string productcode
            )
        {
            // GetPatchInstallFolder opens the product once and also primes commonInstallsFolder;
            // if it fails, PatchInstallFolder stays null and later calls retry the installer
            // lookup.
            PatchInstallFolder = GetPatchInstallFolder(productcode);
            // Needs no product code; returns ".\\" when the sibling Logs folder does not exist.
            LogsFolder = GetLogsFolder();
        }

        /// <summary>
        /// Resolves the TS_DATA_VERSIONED_INSTALL directory of the installed product to a full path
        /// under roaming application data. Unlike GetCommonInstallsFolder it neither creates the
        /// folder nor caches it. It returns null when the product cannot be opened or the code
        /// finds a null entry for that directory.
        /// </summary>
        public static string GetBaseInstallerPath(string productCode)
        {
            string path = null;

            try
            {
                // Keeps installer calls from showing dialogs; the previous UI level is not
                // restored, so the setting stays in effect for later installer calls in this
                // process.
                Installer.SetInternalUI(InstallUIOptions.Silent);

                using (Session installerdb = Installer.OpenProduct(productCode))
                {
                    Package.InstallPathMap map = Package.InstallPathMap.BuildDirectoryPathMap(installerdb.Database,false);
                    Package.InstallPath versionedinstallfolderpath = map["TS_DATA_VERSIONED_INSTALL"];
                    if (versionedinstallfolderpath != null)
                    {
                        // If TargetPath is already rooted, Path.Combine returns it unchanged, so
                        // the application data prefix only applies to relative targets.
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), versionedinstallfolderpath.TargetPath);
                    }
                }
            }
            catch
            {
            }
            return path;

        }

        /// <summary>
        /// Reads the Value column of the TS_PROP_THIS_VERSION row from the Property table of an
        /// .msi package and returns it as text, or null on any failure.
        /// </summary>
        public static string GetBaseVersionFromBaseInstaller(string packagePath)
        {
            string currentbuild = null;

            try
            {
                // Suffix test on the extension, in any case; the exception thrown here is caught
                // below, so a non-.msi path yields null.
                if (!Path.GetExtension(packagePath).EndsWith("msi", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Base Installer not found.");
                }

                Installer.SetInternalUI(InstallUIOptions.Silent);

                using (Session sess = Installer.OpenPackage(packagePath,true))
                {
                    using (View view = sess.Database.OpenView("SELECT * FROM `Property` WHERE `Property`='TS_PROP_THIS_VERSION'"))
                    {
                        view.Execute();
                        // Fetch returns null when no row matches, so GetString then throws and the
                        // method returns null. Field 2 is Value, since the Property table has the
                        // columns Property and Value and record fields count from 1.
                        Record record = view.Fetch();
                        currentbuild = record.GetString(2);
                        view.Close();
                    }
                }
            }
            catch
            {
            }
            return currentbuild;
        }

        /// <summary>
        /// productCode must not be null; the brace normalization and query are the same as in
        /// GetBaseBuild.
        /// </summary>
        public static bool IsProductInstalled(string productCode)
        {
            bool result = false;
            string ourprodCode;

            if (productCode.StartsWith("{"))
            {
                ourprodCode = productCode;
            }
            else
            {
                // Example: "ABC" becomes "{ABC}"; a code that already starts with "{" passes
                // unchanged.
                ourprodCode = string.Format("{0}{1}{2}", "{", productCode, "}");
            }

            // Searches every user context, so an install for any user counts; one or more matches
            // give true.
            IEnumerable<ProductInstallation> installs = ProductInstallation.GetProducts(ourprodCode, null, UserContexts.All);

            if (installs != null)
            {
                int count = installs.Count();

                if (count > 0)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Cached for the process lifetime, so the first successful call's product code wins and
        /// later calls with another code get the same object. If no install is found it stays null
        /// and the query runs again next time.
        /// </summary>
        static MSPFileInfo _baseBuild;
        public static MSPFileInfo GetBaseBuild(string productCode)
        {
            if (_baseBuild == null)
            {
                string ourprodCode;

                if (productCode.StartsWith("{"))
                {
                    ourprodCode = productCode;
                }
                else
                {
                    ourprodCode = string.Format("{0}{1}{2}", "{", productCode, "}");
                }

                IEnumerable<ProductInstallation> installs = ProductInstallation.GetProducts(ourprodCode, null, UserContexts.All);

                // lets get the first
                if (installs != null)
                {
                    int count = installs.Count();

                    if (count > 0)
                    {
                        ProductInstallation install = installs.First();
                        // The installer's local cached package path is handed to MSPFileInfo;
                        // nothing here catches an exception from that constructor, so it reaches
                        // the caller.
                        string packageFileName = install.LocalPackage;
                        _baseBuild = new MSPFileInfo(packageFileName);
                    }
                }
            }
            return _baseBuild;
        }

        /// <summary>
        /// Both are keyed by the patch Sequence version, so enumeration runs in ascending version
        /// order; downloadedPatches is rebuilt on every call, appliedPatches only once.
        /// </summary>
        static SortedDictionary<Version, MSPFileInfo> downloadedPatches;
        static SortedDictionary<Version, MSPFileInfo> appliedPatches;
        /// <summary>
        /// Builds the applied-patch set once from every patch of the product in all user contexts
        /// and states, then returns the same dictionary on every call, so patches applied
        /// afterwards are not seen. GetDownloadedPatches filters against this set only when it has
        /// already been built.
        /// </summary>
        public static SortedDictionary<Version, MSPFileInfo> GetAppliedPatches(string productCode)
        {
            if (appliedPatches == null)
            {
                appliedPatches = new SortedDictionary<Version, MSPFileInfo>();
                IEnumerable<PatchInstallation> patches = PatchInstallation.GetPatches(null, productCode, null, UserContexts.All, PatchStates.All);
                foreach (PatchInstallation p in patches)
                {
                    string applicableFile = p.LocalPackage;

                    if (!string.IsNullOrEmpty(applicableFile))
                    {
                        try
                        {
                            MSPFileInfo msp = new MSPFileInfo(applicableFile);
                            // A second patch with the same Sequence makes Add throw; the catch
                            // drops it, so the first one found is kept. Unreadable package files
                            // are skipped the same way.
                            appliedPatches.Add(msp.Sequence, msp);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return appliedPatches;
        }

        /// <summary>
        /// Opens a patch file's database for transacted writes and copies server metadata into it.
        /// Each statement is committed right after it runs, so a later failure leaves the earlier
        /// changes in place. The MsiPatchMetadata statements are UPDATEs only: a row that does not
        /// exist stays missing. Null server fields leave their rows unchanged.
        /// </summary>
        static void UpdateMSPFile(string file, UpdateInfo ui)
        {
            using (Database d = new Database(file, DatabaseOpenMode.Transact))
            {
                if (ui.Name != null)
                {
                    string sql = "UPDATE MsiPatchMetadata SET Value = ?";
                    sql += " WHERE Property = 'DisplayName'";
                    d.Execute(sql, new Record(new object[] { ui.Name }));
                    d.Commit();
                }

                if (ui.DescriptionURL != null)
                {
                    string sql = "UPDATE MsiPatchMetadata SET Value = ?";
                    sql += " WHERE Property = 'MoreInfoURL'";
                    d.Execute(sql, new Record(new object[] { ui.DescriptionURL }));
                    d.Commit();
                }

                if (ui.Description !=null)
                {
                    // Description goes through Utility.EncodeTo64 and is written as a literal in
                    // the SQL text, unlike Name and DescriptionURL, which are bound as parameters.
                    string ed64str = QuadaRo.Update.Utils.Utility.EncodeTo64(ui.Description);

                    string sql = "UPDATE MsiPatchMetadata SET Value = ";
                    sql += "'" + ed64str + "'";
                    sql += " WHERE Property = 'Description'";
                    d.Execute(sql);
                    d.Commit();
                }

                // For each of four keys in the custom key/value table, an existing row is updated,
                // otherwise a row is inserted. Any failure in this block is swallowed, keeping
                // whatever was committed before it.
                if (d.Tables.Contains("_QuadaRo"))
                {
                    try
                    {
                        // Keys are read once before any write; each key is handled only once
                        // below, so rows inserted here never need to be in this list.
                        IList<string> keys = d.ExecuteStringQuery("SELECT `Key` FROM `_QuadaRo`", (Record)null);
                        if (keys != null)
                        {
                            string sql;
                            if (keys.Contains("DeploymentType"))
                            {
                                sql = "UPDATE `_QuadaRo` SET `Value` = ?";
                                sql += " WHERE `Key` = 'DeploymentType'";
                                d.Execute(sql, new Record(new object[] { ui.DeploymentType }));
                                d.Commit();
                            }
                            else
                            {
                                // SqlInsertString holds one parameter marker per table column, so
                                // the two-value record expects a table with exactly the columns
                                // Key and Value, in that order.
                                TableInfo info = d.Tables["_QuadaRo"];
                                sql = info.SqlInsertString;
                                d.Execute(sql, new Record(new object[] { "DeploymentType", ui.DeploymentType }));
                                d.Commit();
                            }

                            if (keys.Contains("ISBAD"))
                            {
                                sql = "UPDATE `_QuadaRo` SET `Value` = ";
                                // Flags are stored as the strings "TRUE" or "FALSE", not as
                                // numbers.
                                sql += "'" + (ui.IsBad ? "TRUE" : "FALSE")+ "'";
                                sql += " WHERE `Key` = 'ISBAD'";
                                d.Execute(sql);
                                d.Commit();
                            }
                            else
                            {
                                TableInfo info = d.Tables["_QuadaRo"];
                                sql = info.SqlInsertString;
                                d.Execute(sql, new Record(new object[] { "ISBAD", ui.IsBad ? "TRUE" : "FALSE" }));
                                d.Commit();
                            }

                            if (keys.Contains("ISCRITICAL"))
                            {
                                sql = "UPDATE `_QuadaRo` SET `Value` = ";
                                sql += "'" + (ui.IsCritical ? "TRUE" : "FALSE")+ "'";
                                sql += " WHERE `Key` = 'ISCRITICAL'";
                                d.Execute(sql);
                                d.Commit();
                            }
                            else
                            {
                                TableInfo info = d.Tables["_QuadaRo"];
                                sql = info.SqlInsertString;
                                d.Execute(sql, new Record(new object[] { "ISCRITICAL", ui.IsCritical ? "TRUE" : "FALSE" }));
                                d.Commit();
                            }

                            if (keys.Contains("UPDATENUM"))
                            {
                                sql = "UPDATE `_QuadaRo` SET `Value` = ?";
                                sql += " WHERE `Key` = 'UPDATENUM'";
                                d.Execute(sql, new Record(new object[] { ui.UpdateNum }));
                                d.Commit();
                            }
                            else
                            {
                                TableInfo info = d.Tables["_QuadaRo"];
                                sql = info.SqlInsertString;
                                d.Execute(sql, new Record(new object[] { "UPDATENUM", ui.UpdateNum }));
                                d.Commit();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Pushes server metadata into two sets of patch files: the .msp files downloaded into the
        /// patch folder, then the local cached copies of patches already applied to the product. A
        /// file matches the server entry whose SequenceNo, parsed as a Version, equals the file's
        /// Sequence. The first exception ends the whole sync silently; for example, a null patch
        /// folder makes Directory.GetFiles throw, and the applied patches are then skipped too.
        /// </summary>
        public static void SyncWithServer(string productCode, List<UpdateInfo> serverInfo)
        {
            try
            {
                if (serverInfo == null)
                {
                    return;
                }

                // now sync the information between downloaded updates and server information
                string[] files = Directory.GetFiles(GetPatchInstallFolder(productCode), @"*.msp");
                foreach (string f in files)
                {
                    MSPFileInfo mi = new MSPFileInfo(f);
                    // Version equality compares each component: "1.2.3" matches 1.2.3, but "1.2"
                    // does not match 1.2.0 because its Build part is -1. A SequenceNo that cannot
                    // be parsed throws and ends the sync.
                    UpdateInfo first = serverInfo.FirstOrDefault(p => new Version(p.SequenceNo) == mi.Sequence);

                    if (first != null)
                    {
                        UpdateMSPFile(f, first);
                    }
                }

                // now sync the information in the applied updates and server information
                IEnumerable<PatchInstallation> patches = PatchInstallation.GetPatches(null, productCode, null, UserContexts.All, PatchStates.All);
                foreach (PatchInstallation p in patches)
                {
                    string applicableFile = p.LocalPackage;
                    MSPFileInfo mi = new MSPFileInfo(applicableFile);
                    UpdateInfo first = serverInfo.FirstOrDefault(e => new Version(e.SequenceNo) == mi.Sequence);

                    if (first != null)
                    {
                        // Cached installer packages can carry the read-only attribute; it is
                        // cleared for the write and set again afterwards only if it was set
                        // before.
                        bool isReadonly = (System.IO.File.GetAttributes(applicableFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

                        if (isReadonly)
                        {
                            System.IO.File.SetAttributes(applicableFile, System.IO.File.GetAttributes(applicableFile) & ~FileAttributes.ReadOnly);
                        }

                        UpdateMSPFile(applicableFile, first);

                        if (isReadonly)
                        {
                            System.IO.File.SetAttributes(applicableFile, System.IO.File.GetAttributes(applicableFile) | FileAttributes.ReadOnly);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rescans the patch folder on each call, keeping the .msp files built for basebuild that
        /// are not already in appliedPatches. The shared dictionary is cleared and refilled in
        /// place, so a result returned earlier changes too. Files that fail to load or repeat a
        /// Sequence are skipped by the catch.
        /// </summary>
        public static SortedDictionary<Version, MSPFileInfo> GetDownloadedPatches(string productCode, int basebuild)
        {
            if (downloadedPatches == null)
            {
                downloadedPatches = new SortedDictionary<Version, MSPFileInfo>();
            }
            downloadedPatches.Clear();
            // Lists every file and filters here, unlike SyncWithServer, which passes a "*.msp"
            // pattern.
            string[] files = Directory.GetFiles(GetPatchInstallFolder(productCode));

            foreach (string f in files)
            {
                if (Path.GetExtension(f).EndsWith("msp", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        MSPFileInfo msp = new MSPFileInfo(f);
                        if (appliedPatches != null && appliedPatches.ContainsKey(msp.Sequence))
                        {
                            continue;
                        }

                        // Only patches whose RTMBuild equals the caller's base build are kept;
                        // patches for other base builds are left out even when not applied.
                        if (msp.RTMBuild == basebuild)
                        {
                            downloadedPatches.Add(msp.Sequence, msp);
                        }
                    }
                    catch 
                    {
                    }
                }
            }
            return downloadedPatches;
        }

        /// <summary>
        /// Copies the patch installer and the Windows Installer interop library it sits beside into
        /// the patch folder, overwriting older copies. If the first copy succeeds and the second
        /// fails, the result is false but the executable stays copied.
        /// </summary>
        public static bool CopyInstaller()
        {
            bool result = false;

            try
            {
                string from = Path.Combine(ProgramFolder, "PatchInstaller.exe");
                string to = Path.Combine(PatchInstallFolder, "PatchInstaller.exe");

                System.IO.File.Copy(from, to, true);

                string fromMsi = Path.Combine(ProgramFolder, "Microsoft.Deployment.WindowsInstaller.dll");
                string toMsi = Path.Combine(PatchInstallFolder, "Microsoft.Deployment.WindowsInstaller.dll");

                System.IO.File.Copy(fromMsi, toMsi, true);

                result = true;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds a log file name from local time: day without a leading zero, full month name in
        /// the current culture, year, then 24-hour time with dots, so a time of 14:07:09 ends the
        /// name with "14.07.09.log".
        /// </summary>
        public static string getLogDateTimePart()
        {
            DateTime curDate = DateTime.Now;

            string file = curDate.Date.Day
                + "_" + curDate.Date.ToString("MMMM") // date time format accepts capital M for month
                + "_" + curDate.Date.Year
                + "_" + curDate.ToString("HH.mm.ss")
                + ".log";

            return file;
        }
        /// <summary>
        /// Asks BitsManager for the text of the job's last error into a 512-character buffer and
        /// appends it to Bits.log in LogsFolder. Nothing is written when that call returns false or
        /// the text is empty.
        /// </summary>
        public static void LogPatchError(string jobGuid, string path)
        {
            // func read current error from the job            
            char[] buffer = new char[512];
            int ErrorCode = 0;
            if (BitsManager.TSPatchGetErrorDetailsEx(jobGuid, buffer, buffer.Length, out ErrorCode))
            {
                ErrorObject ErrorDetails = new ErrorObject();
                ErrorDetails.ErrorCode = ErrorCode;

                string errorMessage = Utility.StringFromCharBuffer(buffer);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    string logfile = Path.Combine(LogsFolder, "Bits.log");

                    // write
                    using (StreamWriter writer = new StreamWriter(logfile, true))
                    {
                        // The embedded "\n" is a bare line feed, while WriteLine ends the entry
                        // with Environment.NewLine; each entry is the timestamp and message, then
                        // a URL line.
                        writer.WriteLine("{0}:{1}\nURL: {2}", DateTime.Now, errorMessage, path);
                        writer.Close();
                    }                    
                }
             }
        }

        public static void WriteGuidToFile(string file, string updateGuid)
        {
            // read the file
            if (System.IO.File.Exists(file))
            {
                XDocument doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                // first, check and see if the update guid is in the list,
                // if it is, then we do not have to add anything
                var update = doc.Element("Updates").Elements("Update").Where(x => (string)x.Attribute("Guid") == updateGuid);

                if (update.Count() == 0)
                {
                    XElement content = new XElement("Update", new XAttribute("Guid", updateGuid));
                    doc.Element("Updates").Add(content);
                    // Loading with PreserveWhitespace and saving with DisableFormatting keeps the
                    // file's existing layout and appends the new element without reindenting.
                    doc.Save(file, SaveOptions.DisableFormatting);
                }

            }
            else
            {
                // create this file
                XElement doc = new XElement("Updates");
                XElement content = new XElement("Update", new XAttribute("Guid", updateGuid));
                doc.Add(content);

                doc.Save(file, SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Returns an empty set when the file does not exist. Each Guid attribute is parsed into a
        /// Guid, so a missing or malformed attribute throws, and text forms of one GUID that differ
        /// only in case or format become a single entry.
        /// </summary>
        public static HashSet<Guid> loadGuids(string file)
        {
            HashSet<Guid> result = new HashSet<Guid>();
            // read the file
            if (System.IO.File.Exists(file))
            {
                XDocument doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                var updates = doc.Element("Updates").Elements("Update");
                var guids = from p in updates
                            select new Guid((string)p.Attribute("Guid"));

                foreach (Guid guid in guids)
                {
                    result.Add(guid);
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites the file with an Applicable_Updates document. A local patch becomes one
        /// Update element under Downloaded_Updates with Downloaded_Count 1, plus
        /// Downloaded_Required_Count 1 when the current build is bad and the local patch is not.
        /// Each server entry becomes an Update element under Available_Updates, counted by
        /// Available_Count. With both inputs null, only the empty root is written.
        /// </summary>
        public static void WriteAvailableUpdatesFile(string file, List<UpdateInfo> servers, MSPFileInfo local,bool badCurrentBuild)
        {
            XElement doc = new XElement("Applicable_Updates");

            if (local != null)
            {
                XElement downloaded = new XElement("Downloaded_Updates");
                doc.Add(downloaded);

                if (badCurrentBuild && !local.IsBad)
                {
                    doc.Add(new XAttribute("Downloaded_Required_Count", 1));
                }

                doc.Add(new XAttribute("Downloaded_Count", 1));

                // Each public property becomes a child element named after it, with a null value
                // written as empty text; reflection does not guarantee property order, so element
                // order may vary.
                var properties = typeof(MSPFileInfo).GetProperties().Select(prop => new { prop, val = prop.GetValue(local, null) }).
                Where(e => e.prop.GetGetMethod() != null).
                Select(e2 => new XElement(e2.prop.Name, e2.val == null ? "" : e2.val));

                XElement content = new XElement("Update", properties.ToArray());
                downloaded.Add(content);
            }

            if (servers != null)
            {
                doc.Add(new XAttribute("Available_Count", servers.Count));
                XElement all = new XElement("Available_Updates");
                doc.Add(all);

                foreach (UpdateInfo ui in servers)
                {
                    var properties = typeof(UpdateInfo).GetProperties().Select(prop => new { prop, val = prop.GetValue(ui, null) }).
                        Where(e => e.prop.GetGetMethod() != null).
                        Select(e2 => new XElement(e2.prop.Name, e2.val == null ? "" : e2.val));
                    XElement content = new XElement("Update", properties.ToArray());
                    all.Add(content);
                }
            }

            doc.Save(file, SaveOptions.DisableFormatting);

        }

        /// <summary>
        /// Resolves TS_DATA_VERSIONED_PATCHES under roaming application data, creates the folder
        /// and caches it, and primes commonInstallsFolder from TS_DATA_VERSIONED_INSTALL if that is
        /// still empty. When the patches entry is absent, TargetPath on null throws, the catch
        /// returns null, and the next call tries again. As with the other caches, the first
        /// successful product code wins.
        /// </summary>
        static string pathforPatches;
        public static string GetPatchInstallFolder(string productCode)
        {
            if (string.IsNullOrEmpty(pathforPatches))
            {
                try
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);

                    using (Session installerdb = Installer.OpenProduct(productCode))
                    {
                        Package.InstallPathMap map = Package.InstallPathMap.BuildDirectoryPathMap(installerdb.Database,false);
                        Package.InstallPath versionedpatchfolderpath = map["TS_DATA_VERSIONED_PATCHES"];
                        string versionedpatchfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), versionedpatchfolderpath.TargetPath);

                        if (!Directory.Exists(versionedpatchfolder))
                        {
                            Directory.CreateDirectory(versionedpatchfolder);
                        }

                        pathforPatches = versionedpatchfolder;

                        if (string.IsNullOrEmpty(commonInstallsFolder))
                        {
                            Package.InstallPath versionedinstallfolderpath = map["TS_DATA_VERSIONED_INSTALL"];
                            if (versionedinstallfolderpath != null)
                            {
                                // The variable is reused here to hold the install folder path.
                                versionedpatchfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), versionedinstallfolderpath.TargetPath);

                                if (!Directory.Exists(versionedpatchfolder))
                                {
                                    Directory.CreateDirectory(versionedpatchfolder);
                                }

                                commonInstallsFolder = versionedpatchfolder;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return pathforPatches;
        }

        static string pathforLogs;
        public static string GetLogsFolder()
        {
            string path = CurrentFolder;

            if (string.IsNullOrEmpty(pathforLogs))
            {
                // Example: a base directory of "C:\App\Program\" is trimmed and split, "Program"
                // is replaced by "Logs", and the result is "C:\App\Logs". The last segment must
                // equal "program" in any case, otherwise ".\\" is returned.
                string programfolder = AppDomain.CurrentDomain.BaseDirectory;
                string sitelocation = programfolder.TrimEnd(Path.DirectorySeparatorChar);
                string[] tokens = sitelocation.Split(Path.DirectorySeparatorChar);

                if (tokens[tokens.Length - 1].Equals("program", StringComparison.OrdinalIgnoreCase))
                {
                    tokens[tokens.Length - 1] = "Logs";
                    
                    // The derived path is cached only when the folder exists; until then every call
                    // returns the ".\\" fallback.
                    string logsFolder = String.Join(new string(Path.DirectorySeparatorChar, 1), tokens);

                    if (Directory.Exists(logsFolder))
                    {
                        path = pathforLogs = logsFolder;
                    }
                }
            }
            else
            {
                path = pathforLogs;
            }

            return path;
        }

        /// <summary>
        /// Filled by either GetPatchInstallFolder or GetCommonInstallsFolder, whichever succeeds
        /// first.
        /// </summary>
        static string commonInstallsFolder;

        /// <summary>
        /// Same lookup as GetBaseInstallerPath but creates the folder and caches it; an absent
        /// directory entry throws inside the try, so the result is null and the next call retries.
        /// </summary>
        public static string GetCommonInstallsFolder(string productCode)
        {
            if (string.IsNullOrEmpty(commonInstallsFolder))
            {
                try
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);

                    using (Session installerdb = Installer.OpenProduct(productCode))
                    {
                        Package.InstallPathMap map = Package.InstallPathMap.BuildDirectoryPathMap(installerdb.Database,false);
                        Package.InstallPath versionedinstallfolderpath = map["TS_DATA_VERSIONED_INSTALL"];
                        string versionedinstallfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), versionedinstallfolderpath.TargetPath);

                        if (!Directory.Exists(versionedinstallfolder))
                        {
                            Directory.CreateDirectory(versionedinstallfolder);
                        }

                        commonInstallsFolder = versionedinstallfolder;
                    }
                }
                catch
                {
                }
            }

            return commonInstallsFolder;
        }

        /// <summary>
        /// Builds and creates the folder common\versionFilter\rtm; for example, "7.1" and "1200"
        /// give "&lt;common&gt;\7.1\1200". When the common folder is unavailable or creation fails,
        /// ".\\" is returned instead.
        /// </summary>
        public static string GetInstallDownloadFolder(string productCode, string versionFilter, string rtm)
        {
            string path = CurrentFolder;

            try
            {
                string folder = GetCommonInstallsFolder(productCode);
                if (!string.IsNullOrEmpty(folder))
                {
                    string versionFolder = Path.Combine(folder, versionFilter);
                    string rtmFolder = Path.Combine(versionFolder, rtm);

                    if (!Directory.Exists(rtmFolder))
                    {
                        Directory.CreateDirectory(rtmFolder);
                    }
                    path = rtmFolder;
                }
            }
            catch
            {
            }

            return path;
        }

        /// <summary>
        /// Starts UpdateViewer.exe from ProgramFolder and does nothing if it is absent. Quotes are
        /// stripped from the user name and null becomes empty, so groupID 3 with user a"b gives the
        /// arguments -g 3 -u "ab". Disposing the Process object releases its handle without
        /// stopping the started program.
        /// </summary>
        public static void LaunchUpdateManagerApp(int groupID, string userName)
        {            
            string updateViewerPath = Path.Combine(ProgramFolder, "UpdateViewer.exe");

            if (System.IO.File.Exists(updateViewerPath))
            {
                using (System.Diagnostics.Process updateViewerProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = updateViewerPath,
                        Arguments = string.Format("-g {0} -u \"{1}\"", groupID, (userName ?? string.Empty).Replace("\"", string.Empty)),
                        WorkingDirectory = ProgramFolder
                    }
                })
                {
                    updateViewerProcess.Start();
                }
            }
        }
    }
}
