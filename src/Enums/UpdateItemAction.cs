namespace QuadaRo.Update.Enums
{
    /// <summary>
    /// Defines an enumeration for all actions that can be taken upon a PatchItem.
    /// </summary>
    public enum UpdateItemAction
    {
        /// <summary>
        /// Apply downloaded Patch.
        /// </summary>
        Apply,

        /// <summary>
        /// Remove currently applied Patch.
        /// </summary>
        Remove,

        /// <summary>
        /// Download Patch.
        /// </summary>
        Download,

        /// <summary>
        /// Cancel Download
        /// </summary>
        CancelDownload,

        /// <summary>
        /// Retry Download
        /// </summary>
        RetryDownload,

        /// <summary>
        /// Unavailable Version
        /// </summary>
        Unavailable
    }
}
