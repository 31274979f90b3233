/*
 * Whether an update is reported as available or already downloaded.
 */
namespace QuadaRo.Update.Enums
{
    public enum ReportedState
    {
        Available,
        Downloaded
    }
}
