namespace QuadaRo.Update.Enums
{
    /// <summary>
    /// Defines an enumeration for all fsys that can be used for
    /// the Summary User Control's display states.
    /// </summary>
    public enum SummaryDisplayMode
    {
        /// <summary>
        /// No updates or patches are available. Summary should not be displayed.
        /// </summary>
        None,

        /// <summary>
        /// No QuadaRo software or patches are available. Up-to-date box message should be displayed.
        /// </summary>
        UpToDate,

        /// <summary>
        /// QuadaRo software updates are available. Update Patches should be displayed.
        /// </summary>
        Available,

        /// <summary>
        /// Patches are available. Patch Ribbon should be displayed.
        /// </summary>
        AvailableCritical
    }
}
