/*
 * Asks the shell for the taskbar's position and state, sending two appbar messages with the same
 * APPBARDATA structure.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadaRo.Update.Interops
{
    internal static class PlatformInterop
    {
        /// <summary>
        /// The taskbar's edge, rectangle and auto-hide setting, as the shell reports them.
        /// </summary>
        public static void GetTaskBarInfo(out TaskBarEdge edge, out RECT rect, out bool autoHide)
        {
            // cbSize must hold the structure's size before the shell fills the structure in.
            var data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            NativeMethods.SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref data);
            rect = data.rc;
            switch ((ABEdge)data.uEdge)
            {
                case ABEdge.ABE_TOP: edge = TaskBarEdge.Top; break;
                case ABEdge.ABE_LEFT: edge = TaskBarEdge.Left; break;
                case ABEdge.ABE_RIGHT: edge = TaskBarEdge.Right; break;
                // Any edge value other than top, left or right, bottom included, maps to Bottom.
                default: edge = TaskBarEdge.Bottom; break;
            }

            // The state message returns its bit set as the call's result rather than in the
            // structure. Only the auto-hide bit is tested.
            var state = (ABState)NativeMethods.SHAppBarMessage((int)ABMsg.ABM_GETSTATE, ref data).ToInt32();
            autoHide = (state & ABState.ABS_AUTOHIDE) == ABState.ABS_AUTOHIDE;
        }
    }
}
