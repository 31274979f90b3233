/*
 * Declares the entry points of the platform's native patch-download library and builds job
 * descriptions. Every call goes to TSPatch.dll with Unicode strings, and a job is addressed
 * afterwards by the GUID string that the start call fills in.
 */
using System;
using System.Runtime.InteropServices;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Bits
{
    /// <summary>
    /// The platform's native download helper. Jobs are named by the GUID string that
    /// TSPatchDownload writes into the caller's buffer; states are BitsJobState numbers.
    /// </summary>
    public static class BitsManager
    {
        private const string PatchDll = "TSPatch.dll";

        /// <summary>
        /// The caller allocates jobGuid and passes its size in guidLength. The native side writes
        /// the job's identifier into it, and that string is what the status, progress, finalize,
        /// cancel and error calls take.
        /// </summary>
        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern bool TSPatchDownload([Out] char[] jobGuid, int guidLength, string url, string targetPath, string description, bool resume);

        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern int TSPatchStatus(string jobGuid);

        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern int TSPatchDLProgress(string jobGuid);

        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern bool TSPatchFinalize(string jobGuid);

        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern int TSPatchDownloadCancel(string jobGuid);

        [DllImport(PatchDll, CharSet = CharSet.Unicode)]
        public static extern bool TSPatchGetErrorDetailsEx(string jobGuid, [Out] char[] message, int messageLength, out int errorCode);

        public static string GetBITSJobDescription(string guid, Version version)
        {
            return $"{Constants.BITS_DESCRIPTION_PREFIX}{guid}_{version}";
        }
    }
}
