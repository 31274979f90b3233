/*
 * Appbar screen edges, numbered 0 to 3 as left, top, right, bottom.
 */
namespace QuadaRo.Update.Interops
{
    internal enum ABEdge
    {
        ABE_LEFT = 0,
        ABE_TOP,
        ABE_RIGHT,
        ABE_BOTTOM
    }
}
