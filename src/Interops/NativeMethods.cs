/*
 * Declares the user32 and shell32 functions used for window styles, finding and messaging windows,
 * and taskbar queries. The user32 declarations record the Win32 last error for
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadaRo.Update.Interops
{
    internal static class NativeMethods
    {
        /// <summary>
        /// GWL_STYLE selects the window-style value for GetWindowLong and SetWindowLong. WS_SYSMENU
        /// is the style bit for the title bar's system menu.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("shell32.dll")]
        public static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);
    }
}
