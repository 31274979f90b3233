namespace QuadaRo.Update.Enums
{
    /// <summary>
    /// Defines an enumeration for all fsys that can be used for
    /// the Patch User Control's display states.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Item has been updated. No Update Manager actions should be displayed.
        /// </summary>
        Updated,

        /// <summary>
        /// Updates are downloading. Progress indicator and throbber should be displayed.
        /// </summary>
        Downloading,

        /// <summary>
        /// Error Downloading patch. Message should be displayed.
        /// </summary>
        DownloadError,

        /// <summary>
        /// Patches have been downloaded and need to be applied. Apply Now and More Info should be displayed. Rollback if available.
        /// </summary>
        Apply,

        /// <summary>
        /// Patches have been downloaded and need to be applied. Apply Now and More Info should be displayed. Rollback if available.
        /// </summary>
        ApplyCritical,

        /// <summary>
        /// Patches are available. Download Now and More Info should be displayed.
        /// </summary>
        Available,

        /// <summary>
        /// Patches are available. Download Now and More Info should be displayed.
        /// </summary>
        AvailableCritical
    }
}
