/*
 * Pre-release display choice, with zero meaning up to date.
 */
namespace QuadaRo.Update.Enums
{
    public enum BetaDisplayMode
    {
        UpToDate = 0,
        Alpha = 1,
        Beta = 2,
    }
}
