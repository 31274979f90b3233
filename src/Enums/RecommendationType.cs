/*
 * Recommendation levels that RecommendTypeToString maps to localized display text.
 */
namespace QuadaRo.Update.Enums
{
    public enum RecommendationType
    {
        None,
        Recommended,
        Critical,
        Alpha,
        Beta
    }
}
