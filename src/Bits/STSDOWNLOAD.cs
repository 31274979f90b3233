/*
 * Mirrors a native download record for interop, with fields in declared order and strings stored
 * inline as fixed-length Unicode buffers.
 */
namespace QuadaRo.Update.Bits
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class STSDOWNLOAD
    {
        /// <summary>
        /// Longer strings are truncated to fit, and SizeConst includes the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string GUID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public int nProgress;
        public int nStatus;
    }
}
