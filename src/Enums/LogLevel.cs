/*
 * Logging levels; None comes first, so it is the enum's default value.
 */
namespace QuadaRo.Update.Enums
{
    public enum LogLevel
    {
        None, All, Debug, Info, Error
    }
}
