namespace QuadaRo.Update.File
{
    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Deployment.WindowsInstaller.Package;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using QuadaRo.Update.Service;
    using QuadaRo.Update.Services;
    internal static class Updates
    {
        /// <summary>
        /// Stored only through the property; nothing in this class reads or sets it.
        /// </summary>
        private static bool _isCurrentBuildBad = false;

        /// <summary>
        /// Stays null until the first lookup and is never refreshed afterwards, so patches
        /// installed later in the same process are not seen.
        /// </summary>
        private static SortedDictionary<Version, MSPFileInfo> installedUpdates;
        private static SortedDictionary<Version, MSPFileInfo> downloadedUpdates = new SortedDictionary<Version, MSPFileInfo>();

        /// <summary>
        /// Set by GetApplicableLocalPatch and read by CheckLatestUpdates, so it must be refreshed
        /// before each check.
        /// </summary>
        private static MSPFileInfo largestDldUpdate;


        /// <summary>
        /// Indicates if the current build present is a known bad build
        /// </summary>
        public static bool IsCurrentBuildBad
        {
            get { return _isCurrentBuildBad; }
            set { _isCurrentBuildBad = value; }
        }

        /// <summary>
        /// Gets the list of MSP patches registered on this computer in a ascending/sequential order.
        /// </summary>
        public static SortedDictionary<Version, MSPFileInfo> InstalledUpdates
        {
            get
            {
                return installedUpdates;
            }
        }

        public static SortedDictionary<Version, MSPFileInfo> DownloadedUpdates
        {
            get
            {
                return downloadedUpdates;
            }
        }

        /// <summary>
        /// Gets the latest local patch available
        /// </summary>
        /// <param name="productCode">Product Code</param>
        /// <returns>Patch information of the latest patch. Returns null if no new patch was found.</returns>
        public static MSPFileInfo GetApplicableLocalPatch(string productCode, int rtmBuild)
        {
            // Must run before the downloaded scan, which skips any file whose sequence is already
            // installed.
            GetInstalledUpdates(productCode);    // Cache Installed Updates
            largestDldUpdate = GetLargestDownloadedUpdate(productCode, rtmBuild);    // Cache downloaded updates
            return largestDldUpdate;
        }

        public static KeyValuePair<List<UpdateInfo>, MSPFileInfo> CheckLatestUpdates(string productCode, string groupId, string userName, string versionFilter, string currentVersion,  int rtmBuild)
        {

            // Do this to cache this information
            GetApplicableLocalPatch(productCode, rtmBuild);
            // Throws FormatException if groupId is not numeric.
            ServiceHelper client = new ServiceHelper(Utils.Constants.ProductId, Convert.ToInt32(groupId), userName, versionFilter);
            List<UpdateInfo> latestPatches = client.GetLatestPatches(currentVersion);

            System.Version latestServerVersion = null;

            // Only the first entry is examined, so the service is expected to return the newest
            // patch first. An empty list counts as no updates. Server results for an older base
            // build are dropped.
            if (latestPatches != null && latestPatches.Count > 0 &&
                new System.Version(latestPatches[0].BaseBuild).Revision >= rtmBuild)
            {
                if (latestPatches[0].IsPatch)
                {
                    // For a patch the sequence number is compared; for a full build the base build
                    // version is used instead.
                    latestServerVersion = new System.Version(latestPatches[0].SequenceNo);
                }
                else
                {
                    latestServerVersion = new System.Version(latestPatches[0].BaseBuild);
                }

                // When the downloaded patch is already newer than anything the server offers, no
                // server updates are reported and the download is offered alone.
                if (largestDldUpdate != null && latestServerVersion < largestDldUpdate.Sequence)
                {
                    latestPatches = null;
                }
            }
            else
            {
                latestPatches = null;
            }

            MSPFileInfo localPatchToInstall = null;
            if (latestServerVersion != null)
            {
                // A local patch is only offered when the server list survived the checks above or
                // gave way to it, so if the service returns nothing, nothing is installed either.
                localPatchToInstall = largestDldUpdate;
                // A download older than the server's newest is withheld; one equal to it is kept.
                if (localPatchToInstall != null && localPatchToInstall.Sequence < latestServerVersion)
                {
                    localPatchToInstall = null;
                }
            }
                
            

            return new KeyValuePair<List<UpdateInfo>, MSPFileInfo>(latestPatches, localPatchToInstall);

        }

        /// <summary>
        /// Gets a list of installed MSPs for this product
        /// </summary>
        /// <param name="productCode">Product code</param>
        private static void GetInstalledUpdates(string productCode)
        {
            if (installedUpdates == null)
            {
                installedUpdates = new SortedDictionary<Version, MSPFileInfo>();
                // Null patch and user filters with all contexts and states gather every patch
                // registered for the product.
                IEnumerable<PatchInstallation> patches = PatchInstallation.GetPatches(null, productCode, null, UserContexts.All, PatchStates.All);
                string mspPackage;
                MSPFileInfo localMSPInfo;
                foreach (PatchInstallation patch in patches)
                {
                    mspPackage = patch.LocalPackage;
                    if (!String.IsNullOrEmpty(mspPackage))
                    {
                        // The constructor will throw exceptions if the file is an iffy one
                        try
                        {
                            localMSPInfo = new MSPFileInfo(mspPackage);
                            // Keyed by sequence; a duplicate sequence throws inside the try, so
                            // only the first package with that sequence is kept.
                            installedUpdates.Add(localMSPInfo.Sequence, localMSPInfo);
                        }
                        catch
                        {
                            //Do nothing
                        }
                 }
                }
            }
        }

        /// <summary>
        /// Gets a list of downloaded MSPs for this product
        /// </summary>
        /// <param name="productCode">Product code</param>
        private static void GetDownloadedUpdates(string productCode, int rtmBuild)
        {
            // Lets be fresh and clear the old cache, everytime
            downloadedUpdates.Clear();

            // Throws if the patch folder does not exist; this call is outside the try, so the
            // exception reaches the caller.
            string[] mspPatches = System.IO.Directory.GetFiles(FileOperations.GetPatchInstallFolder(productCode));

            MSPFileInfo localMSPInfo;
            foreach (string mspPackage in mspPatches)
            {
                // GetExtension returns the leading dot, so this matches ".msp" regardless of case.
                if (System.IO.Path.GetExtension(mspPackage).EndsWith("msp", StringComparison.OrdinalIgnoreCase))
                {
                    // The constructor will throw exceptions if the file is an iffy one
                        try
                        {
                            localMSPInfo = new MSPFileInfo(mspPackage);

                            // --Exclusions-- 
                            // 1. If the sequence is already part of the pachtes registered on this machine,
                            // then this update has already been applied.
                            // 2. If the build on which this MSP is based on is a different version, then
                            // skip this update
                            if (installedUpdates != null &&
                                (installedUpdates.ContainsKey(localMSPInfo.Sequence)) )
                            {
                                // Inside try, continue still moves to the next file without
                                // entering the catch.
                                continue;
                            }
                           
                            // Check - if the MSP was created for the same build as this machine
                            if (localMSPInfo.RTMBuild == rtmBuild )
                            {
                                // Two downloaded files with the same sequence throw on Add, and
                                // the catch skips the later one.
                                downloadedUpdates.Add(localMSPInfo.Sequence, localMSPInfo);
                            }
                        }
                        catch
                        {
                            //Do nothing
                        }
                }
            }
        }

        /// <summary>
        /// Gets the largest builds from the list of downloaded updates
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="rtmBuild"></param>
        /// <returns></returns>
        private static MSPFileInfo GetLargestDownloadedUpdate(string productCode, int rtmBuild)
        {
            GetDownloadedUpdates(productCode, rtmBuild);
            // Something was downloaded earlier
            if (downloadedUpdates.Count > 0)
            {
                // If the highest sequence update that is downloaded
                // is greater than the latest sequence update installed
                // then we must offer to install this one
                Version highestInstalledSequence = installedUpdates.Keys.LastOrDefault();
                // Last is safe because Count was checked above; keys are sorted, so this is the
                // highest sequence.
                Version largestDownloadedSequence = downloadedUpdates.Keys.Last();
                // With nothing installed, any same-build download qualifies; otherwise it must be
                // strictly newer, so a download equal to the highest installed sequence returns
                // null.
                if (highestInstalledSequence == null || largestDownloadedSequence > highestInstalledSequence)
                {
                    return downloadedUpdates[largestDownloadedSequence];
                }
                else
                {
                    return null;
                }
            }
            // No updates were downloaded
            else
            {
                return null;
            }
        }
    }
}
