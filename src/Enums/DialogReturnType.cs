/*
 * Outcome a dialog reports: preferences, install, apply or roll back.
 */
namespace QuadaRo.Update.Enums
{
    public enum DialogReturnType
    {
        Preferences,
        Install,
        Apply,
        RollBack,
    }
}
