/*
 * Sequential layout keeps the fields in declared order for marshaling to native appbar calls. By
 * Win32 convention, cbSize carries the structure's byte size.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadaRo.Update.Interops
{
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        public int cbSize;

        public IntPtr hWnd;

        public int uCallbackMessage;

        public int uEdge;

        public RECT rc;

        public IntPtr lParam;
    }
}
