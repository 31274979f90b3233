/*
 * The contract an update helper exposes: it starts up from a message value and shuts down with
 * Uninit, checks for updates by group and user name, shows a view or applies updates against a
 * window handle, and reports expiry state and whether a downloaded update is ready.
 */
using System;
using System.ServiceModel;
using QuadaRo.Update.Enums;

namespace QuadaRo.Update.Interface
{

    public interface IUpdateHelper
    {
        /// <summary>
        /// Initialize the Update Helper
        /// </summary>
        void Init(uint msg);

        void CheckForUpdates(int groupID, string userName, bool downloadAvailable);

        int ApplyLatest(IntPtr hWnd);

        int DisplayView(int groupID, string userName, bool downloadAvailable, IntPtr hWnd, uint msg);

        void Uninit();

        bool ApplyDownloadedUpdate();

        ExpireState CheckStatus(int groupID, string userName, IntPtr hWnd, bool initialCall, bool platformRunOnce);
		
		bool DowloadedUpdateReadyToApply();
    }
}
