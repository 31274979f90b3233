/*
 * Rectangle held as four int edges in left, top, right, bottom order, packed to 4 bytes for native
 * interop.
 */
using System.Runtime.InteropServices;

namespace QuadaRo.Update.Interops
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RECT
    {
        public int left;

        public int top;

        public int right;

        public int bottom;
    }
}
