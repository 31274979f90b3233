/*
 * Appbar state flags, where 3 combines autohide (1) with always-on-top (2).
 */
namespace QuadaRo.Update.Interops
{
    public enum ABState
    {
        ABS_MANUAL = 0,
        ABS_AUTOHIDE = 1,
        ABS_ALWAYSONTOP = 2,
        ABS_AUTOHIDEANDONTOP = 3
    }
}
