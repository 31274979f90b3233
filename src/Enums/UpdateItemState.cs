namespace QuadaRo.Update.Enums
{
    /// <summary>
    /// Describes the fsys that a PatchItem can have during it's lifetime.
    /// </summary>
    public enum UpdateItemState
    {
        /// <summary>
        /// When the system has not been initialized or no state has been defined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Machine state is now consistent with data in PackageCache.  No work is pending.
        /// </summary>
        Applied,

        /// <summary>
        /// Package is uncompressed but not yet applied.
        /// </summary>
        NotAppliedDownloaded,

        /// <summary>
        /// Package was applied previously, but no longer.  Could be as simple as uninstall since Update machiner installs/uninstall MSIs, but could also be something like an obsoleted update.
        /// </summary>
        NotAppliedRolled,

        /// <summary>
        /// In download queue
        /// </summary>
        Downloading,

        /// <summary>
        /// Update is on the service but not downloaded
        /// </summary>
        Available,

        /// <summary>
        /// There was an error downloading the update from the service, for technical reasons, but not returning a "patch is unavailable"
        /// </summary>
        DownloadError,

        /// <summary>
        /// Not available to the machine
        /// </summary>
        Unavailable
    }
}
