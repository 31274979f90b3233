/*
 * Callback shape for native window enumeration: a window handle and a caller-supplied value,
 * returning bool.
 */
using System;

namespace QuadaRo.Update.Interops
{
    public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);
}
