/*
 * Builds a description of an update package from one of three sources: caller-supplied values for
 * an .exe installer, the tables of an .msi or .msp read through the Windows Installer libraries,
 * or an UpdateInfo record returned by the update service. Each constructor checks the file
 * extension first and throws before reading anything if it does not match. Properties a source
 * does not provide keep their defaults: zero, false, null or Guid.Empty. In the first two
 * constructors, failures reading optional data such as the description URL or the custom tables
 * are logged through FileOperations.Log and skipped, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Properties;
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Utils
{
    /// <summary>
    /// Properties are assigned only in the constructors, except DisplayName, Description and
    /// DescriptionURL, which callers may replace later.
    /// </summary>
    public class MSPFileInfo
    {
        /// <summary>
        /// Describes a downloaded .exe installer from values supplied by the caller; only the file
        /// length is read from disk, and both UpdateCode and TargetProductCode receive updateCode.
        /// </summary>
        public MSPFileInfo(string packagePath, string displayName, DateTime deployed, Guid updateCode, string version, string descriptionURL)
        {
            // Path.GetExtension keeps the dot, so this suffix test accepts ".exe" in any letter
            // case; any other extension throws before any property is set.
            if (!System.IO.Path.GetExtension(packagePath).EndsWith("exe", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(UiStrings.ErrorNotAnInstallFile);
            }

            // FileInfo.Length throws FileNotFoundException if the file is absent, so the installer
            // must already be on disk.
            var fi = new FileInfo(packagePath);
            Size = fi.Length;
            Deployed = deployed;
            UpdateCode = updateCode;
            DisplayName = displayName;
            TargetProductCode = updateCode;
            Sequence = new Version(version);
            try
            {
                // A malformed or relative URL is logged and DescriptionURL stays null; the rest of
                // the object is still filled.
                DescriptionURL = new Uri(descriptionURL);
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }

            Path = packagePath;
            // Revision is the fourth version component, or -1 when the version has only two or
            // three parts, so "2.1.0" gives -1.
            RTMBuild = Sequence.Revision;
            Version = version;
        }

        /// <summary>
        /// Reads package metadata directly from an .msi or .msp file, choosing the branch by
        /// extension; any other extension throws.
        /// </summary>
        public MSPFileInfo(string packagePath)
        {
            var isMSI = false;
            if (System.IO.Path.GetExtension(packagePath).EndsWith("msi", StringComparison.OrdinalIgnoreCase))
            {
                isMSI = true;
            }
            else if (System.IO.Path.GetExtension(packagePath).EndsWith("msp", StringComparison.OrdinalIgnoreCase))
            {
                isMSI = false;
            }
            else
            {
                throw new Exception(UiStrings.ErrorNotAPatchFile);
            }

            //MSI assumptions
            if (isMSI)
            {
                try
                {
                    // Switches the Windows Installer UI for this process to silent so opening the
                    // package shows no dialogs.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    // The whole MSI branch sits in one try, so a failed open is logged and the
                    // object is left with only defaults, not even Path.
                    using (var db = Installer.OpenPackage(packagePath, true))
                    {
                        Path = packagePath;
                        var fi = new FileInfo(packagePath);
                        Size = fi.Length;

                        // Indexing [0] throws when the property row is absent, which jumps to the
                        // outer catch and leaves every later property unset.
                        var listDisplayName = db.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='TS_PROP_PRODUCTNAME_VERSION'");
                        DisplayName = listDisplayName[0];
                        // An .msi has no separate description, so the product name fills both
                        // DisplayName and Description.
                        Description = listDisplayName[0];
                        Removable = false;

                        var listVersion = db.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='TS_PROP_THIS_VERSION'");
                        // The build number comes from the fourth version part, e.g. "5.2.0.1187"
                        // gives RTMBuild 1187.
                        var v = new Version(listVersion[0]);
                        RTMBuild = v.Revision;
                        Version = listVersion[0];

                        var listurl = db.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='ARPURLINFOABOUT'");
                        try
                        {
                            DescriptionURL = new Uri(listurl[0]);
                        }
                        catch (Exception e)
                        {
                            FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                        }

                        // Fields with no .msi source get fixed values, and the file's creation
                        // time is used as the deployment date.
                        Sequence = new Version("1.0.0.0");
                        DeploymentType = 6;
                        Deployed = fi.CreationTime;
                        IsBad = false;
                        IsCritical = false;
                        UpdateNum = 0;
                    }
                }
                catch (Exception e)
                {
                    FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                }
            }
            //MSP assumptions
            else
            {
                // DOM the MSP
                using (var patch = new PatchPackage(packagePath))
                {
                    // This branch has no outer try: a failed open or a missing required row throws
                    // out of the constructor; only the URL and the two custom tables are guarded.
                    Path = packagePath;
                    var fi = new FileInfo(packagePath);
                    Size = fi.Length;

                    // Only the first target product code is kept, even if the patch targets
                    // several.
                    TargetProductCode = new Guid(patch.GetTargetProductCodes()[0]);
                    UpdateCode = new Guid(patch.PatchCode);

                    var listDisplayName = patch.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='DisplayName'");
                    DisplayName = listDisplayName[0];

                    var listDescription = patch.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='Description'");
                    Description = listDescription[0];

                    // AllowRemoval is read as an integer, and any nonzero value marks the patch
                    // removable.
                    var listRemovable = patch.ExecuteIntegerQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='AllowRemoval'");
                    Removable = listRemovable[0] != 0;

                    // Only the first MsiPatchSequence row is used.
                    var listSequence = patch.ExecuteStringQuery("SELECT Sequence FROM MsiPatchSequence");
                    Sequence = new Version(listSequence[0]);

                    var listurl = patch.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='MoreInfoURL'");
                    try
                    {
                        DescriptionURL = new Uri(listurl[0]);
                    }
                    catch (Exception e)
                    {
                        FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                    }

                    // The optional _QuadaRo table holds Key/Value pairs; each recognised key is
                    // queried separately, and keys that are absent leave their property at its
                    // default.
                    if (patch.Tables.Contains("_QuadaRo"))
                    {
                        try
                        {
                            // The key list is loaded first so that Contains can test for each key,
                            // using an exact, case-sensitive match.
                            var listKeys = patch.ExecuteStringQuery("SELECT `Key` FROM `_QuadaRo`");
                            if (listKeys != null)
                            {
                                IList<string> listData;
                                if (listKeys.Contains("DeploymentType"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'DeploymentType'");
                                    if (listData != null)
                                    {
                                        // int.Parse throws on non-numeric text; the catch below
                                        // then logs it and skips every key after this one, while
                                        // keeping those already read.
                                        DeploymentType = int.Parse(listData[0]);
                                    }
                                }

                                if (listKeys.Contains("VERSION"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'VERSION'");
                                    if (listData != null)
                                    {
                                        Version = listData[0];
                                    }
                                }

                                if (listKeys.Contains("RTMBUILD"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'RTMBUILD'");
                                    if (listData != null)
                                    {
                                        RTMBuild = int.Parse(listData[0]);
                                    }
                                }

                                if (listKeys.Contains("DEPLOYED"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'DEPLOYED'");
                                    if (listData != null)
                                    {
                                        // DateTime.Parse uses the current culture, so the stored
                                        // text must be in a format that culture accepts.
                                        Deployed = DateTime.Parse(listData[0]);
                                    }
                                }

                                if (listKeys.Contains("ISBAD"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'ISBAD'");
                                    if (listData != null)
                                    {
                                        // Only the first character is tested after lowercasing, so
                                        // "True", "TRUE" and "t" give true, while "false" or "1"
                                        // give false; a value with no characters throws into the
                                        // catch.
                                        IsBad = listData[0].ToLower()[0] == 't';
                                    }
                                }

                                if (listKeys.Contains("ISCRITICAL"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'ISCRITICAL'");
                                    if (listData != null)
                                    {
                                        IsCritical = listData[0].ToLower()[0] == 't';
                                    }
                                }

                                if (listKeys.Contains("UPDATENUM"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'UPDATENUM'");
                                    if (listData != null)
                                    {
                                        UpdateNum = int.Parse(listData[0]);
                                    }
                                }

                                if (listKeys.Contains("ISREBASED"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'ISREBASED'");
                                    if (listData != null)
                                    {
                                        IsRebased = listData[0].ToLower()[0] == 't';
                                    }
                                }

                                if (listKeys.Contains("FULLBASEVERSION"))
                                {
                                    listData = patch.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'FULLBASEVERSION'");
                                    if (listData != null)
                                    {
                                        FullBaseVersion = listData[0];
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                        }
                    }

                    // When this table is present, RegisterVersions becomes non-null; without it
                    // the list stays null.
                    if (patch.Tables.Contains("_QuadaRoCOMReg"))
                    {
                        try
                        {
                            // The list is created before the loop, so an unparsable entry is
                            // logged and the versions parsed before it stay in place.
                            var listKeys = patch.ExecuteStringQuery("SELECT * FROM _QuadaRoCOMReg");
                            RegisterVersions = new List<Version>();
                            foreach (var key in listKeys) 
                            {
                                RegisterVersions.Add( new Version(key));
                            }
                        }
                        catch (Exception e)
                        {
                            FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                        }
                    }
                }
            }
        }

        //Construct from _UpdateInfo service call
        public MSPFileInfo(string packagePath, UpdateInfo info)
        {
            // Builds the object from a service record for an .exe installer; the same extension
            // rule as the first constructor applies.
            if (!System.IO.Path.GetExtension(packagePath).EndsWith("exe", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(UiStrings.ErrorNotAnInstallFile);
            }

            var basever = new Version(info.BaseBuild);
            Path = packagePath;
            Deployed = info.AvailableDate;
            // new Guid and new Version throw on malformed text, and nothing in this constructor is
            // caught, so one bad service field aborts construction.
            UpdateCode = new Guid(info.GUID);
            DisplayName = info.Name;
            DeploymentType = info.DeploymentType;
            UpdateNum = info.UpdateNum;
            Removable = false;
            Sequence = new Version(info.SequenceNo);
            Description = info.Description;
            // Unlike the other constructors, a malformed DescriptionURL throws here instead of
            // being logged.
            DescriptionURL = new Uri(info.DescriptionURL);
            // Size comes from the service record, not from the file, so the file is never read by
            // this constructor.
            Size = info.Size;
            RTMBuild = basever.Revision;
            Version = info.Version;
            IsBad = info.IsBad;
            IsCritical = info.IsCritical;
        }

        //Data members
        public DateTime Deployed { get; private set; }

        /// <summary>
        /// Guid.Empty for an .msi; in the first constructor it equals UpdateCode.
        /// </summary>
        public Guid TargetProductCode { get; private set; }

        public Guid UpdateCode { get; private set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Zero unless set by the fixed .msi value, a DeploymentType key in an .msp, or the service
        /// record.
        /// </summary>
        public int DeploymentType { get; private set; }

        public int UpdateNum { get; private set; }

        public bool Removable { get; private set; }

        public Version Sequence { get; private set; }

        public string Description { get; set; }

        public Uri DescriptionURL { get; set; }

        public string Path { get; private set; }

        public long Size { get; private set; }

        /// <summary>
        /// Fourth part of a version string, -1 when it has fewer parts, and zero for an .msp
        /// without an RTMBUILD key.
        /// </summary>
        public int RTMBuild { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// Null unless the _QuadaRoCOMReg table exists in an .msp.
        /// </summary>
        public List<Version> RegisterVersions { get; private set; }

        public bool IsBad { get; private set; }

        public bool IsCritical { get; private set; }

        /// <summary>
        /// Set only from an ISREBASED key in an .msp; false otherwise.
        /// </summary>
        public bool IsRebased { get; private set; }

        /// <summary>
        /// Set only from a FULLBASEVERSION key in an .msp; null otherwise.
        /// </summary>
        public string FullBaseVersion { get; private set; }

        /// <summary>
        /// Lists a subset of properties, one per line separated by \n; size, dates and the other
        /// flags are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name: {0},\nUpdate Code: {1},\nTarget Code: {2},\nRemovable: {3},\nSequence: {4},\nDescription URL: {5},\nPath: {6},\nRTMBuild: {7},\nVersion: {8},\nIsRebased: {9},\nFullBaseVersion: {10}",
                DisplayName, UpdateCode, TargetProductCode, Removable, Sequence, DescriptionURL, Path, RTMBuild, Version, IsRebased, FullBaseVersion);
        }
    }
}
