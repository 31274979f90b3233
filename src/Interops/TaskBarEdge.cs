/*
 * Taskbar edge with Bottom at zero. ABEdge uses 0 for left, so the two enums cannot be cast
 * directly.
 */
namespace QuadaRo.Update.Interops
{
    public enum TaskBarEdge
    {
        Bottom = 0,
        Top = 1,
        Left = 2,
        Right = 3
    }
}
