/*
 * Expiry and update status of the installed version.
 */
namespace QuadaRo.Update.Enums;

public enum ExpireState
{
    UpToDate,

    VersionExpired,

    UpdateExpired,

    VersionExpiring,

    UpdateExpiring,

    UpdateRollback,

    UpdateAvailable
}
