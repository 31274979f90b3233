/*
 * Entry point that the host drives. Init must run first; it creates the installer wrapper and the
 * shared download helper. Most methods return early or give -1 when Init failed or the installer
 * reports a critical error, but CheckStatus runs regardless. CheckForUpdates stores the service's
 * list, writes it to AvailableUpdates.xml and may start a background download, whose completion
 * returns through CheckForUpdateforRebase. Uninit stops that download. BaseVersion and
 * CurrentVersion are static, so the last successful Init in the process sets them for every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using QuadaRo.Update.Dialogs;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Interface;
using QuadaRo.Update.Model;
using QuadaRo.Update.Services;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update
{
    /// <summary>
    /// The component as the platform calls it. The product code comes from the host's
    /// configuration (appSettings "ProductCode").
    /// </summary>
    public class UpdateHelper : IUpdateHelper
    {
        private InstallerEx _installer;
        private DownloadHelperModel _downloadHelper;
        /// <summary>
        /// The last list the service returned, read when a finished download is matched to its
        /// record. It stays null until CheckForUpdates gets a result.
        /// </summary>
        private List<UpdateInfo> _serverUpdates;
        /// <summary>
        /// Message number given to each tray balloon. Init sets it, and DisplayView replaces it
        /// with its own argument.
        /// </summary>
        private uint _msg;

        public static string BaseVersion { get; private set; }

        public static string CurrentVersion { get; private set; }

        /// <summary>
        /// Init keeps _installer even on a critical error, so both conditions are needed.
        /// </summary>
        private bool IsReady => _installer != null && !_installer.IsCriticalError;

        private int RtmBuild => new Version(_installer.BaseVersion).Revision;

        public void Init(uint msg)
        {
            _msg = msg;
            _installer = new InstallerEx(ConfigurationManager.AppSettings["ProductCode"]);
            // The log folder is set before the error check so that a failing installer can still
            // log.
            FileOperations.LogsFolder = _installer.LogsFolder;
            // On a critical error the static versions keep their earlier values and no download
            // helper is made; Uninit tolerates the missing helper.
            if (_installer.IsCriticalError)
            {
                return;
            }

            BaseVersion = _installer.BaseVersion;
            CurrentVersion = _installer.CurrentVersion;
            _downloadHelper = new DownloadHelperModel(_installer) { CheckForUpdateforRebase = CheckForUpdateforRebase };
        }

        public void CheckForUpdates(int groupID, string userName, bool downloadAvailable)
        {
            if (!IsReady)
            {
                return;
            }

            try
            {
                KeyValuePair<List<UpdateInfo>, MSPFileInfo> updates = _installer.CheckLatestUpdates(_installer.ProductCode,
                    groupID.ToString(), userName, _installer.BaseVersion, _installer.CurrentVersion, RtmBuild);
                // Stored before the file is written, so a later download completion can find its
                // record even if writing the file throws.
                _serverUpdates = updates.Key;
                FileOperations.WriteAvailableUpdatesFile(Path.Combine(_installer.PatchInstallFolder, Constants.AVAILABLE_UPDATES_XML),
                    updates.Key, updates.Value, _installer.IsCurrentBuildBad);

                // A non-null package in the result takes priority over the offered list: the
                // balloon reports a download and nothing new is fetched.
                if (updates.Value != null)
                {
                    ShowBalloon(ReportedState.Downloaded);
                }
                else if (updates.Key != null)
                {
                    if (downloadAvailable)
                    {
                        // Only the first entry, in the order the service returned them, is
                        // fetched.
                        _downloadHelper.Start(UpdateModel.FromService(updates.Key[0]), true);
                    }
                    ShowBalloon(ReportedState.Available);
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
        }

        public bool DowloadedUpdateReadyToApply()
        {
            // The same local-patch lookup runs again in ApplyDownloadedUpdate, so the answer
            // reflects the folder at each call.
            return IsReady && _installer.GetApplicableLocalPatch(_installer.ProductCode, RtmBuild) != null;
        }

        public bool ApplyDownloadedUpdate()
        {
            MSPFileInfo patch = IsReady ? _installer.GetApplicableLocalPatch(_installer.ProductCode, RtmBuild) : null;
            // The path is quoted so that a path with spaces reaches the installer as one argument.
            return patch != null && StartPatchInstaller(_installer, "\"" + patch.Path + "\"");
        }

        public int ApplyLatest(IntPtr hWnd)
        {
            if (!IsReady)
            {
                return -1;
            }

            var prompt = new BackupPromptWindow();
            new WindowInteropHelper(prompt).Owner = hWnd;
            bool? answer = prompt.ShowDialog();
            // LaunchPreferences is checked before the answer, so choosing preferences wins
            // whatever the prompt returned.
            if (prompt.LaunchPreferences)
            {
                return (int)DialogReturnType.Preferences;
            }
            // -1: the prompt was closed, or nothing was applied.
            return answer == true && ApplyDownloadedUpdate() ? (int)DialogReturnType.Apply : -1;
        }

        public int DisplayView(int groupID, string userName, bool downloadAvailable, IntPtr hWnd, uint msg)
        {
            if (!IsReady)
            {
                return -1;
            }

            // Balloons shown after this point use this message number instead of the one from
            // Init.
            _msg = msg;
            var view = new UpdateManagerView(_installer, _downloadHelper, groupID, userName, downloadAvailable);
            new WindowInteropHelper(view).Owner = hWnd;
            // -1: the window was closed without an action.
            return view.ShowDialog() == true ? (int)view.ActionType : -1;
        }

        /// <summary>
        /// Runs without the critical-error guard: the expiry check stays in force. The initial call
        /// offers the expiry choices; a later one shows the plain expiry warning.
        /// </summary>
        public ExpireState CheckStatus(int groupID, string userName, IntPtr hWnd, bool initialCall, bool platformRunOnce)
        {
            var dialog = new ExpirationDialog { GroupID = groupID.ToString(), UserName = userName };
            ExpireState state = dialog.CheckStatus(hWnd);
            // Expired and expiring states show a window, and rollback shows its own warning. Any
            // other state shows nothing and is returned unchanged.
            switch (state)
            {
                case ExpireState.VersionExpired:
                case ExpireState.UpdateExpired:
                case ExpireState.VersionExpiring:
                case ExpireState.UpdateExpiring:
                    if (!initialCall)
                    {
                        var notice = new ExpirationWarning { ExpireMode = dialog.ExpireMode, CurrentExpDate = dialog.CurrentExpDate };
                        new WindowInteropHelper(notice).Owner = hWnd;
                        notice.ShowDialog();
                        break;
                    }
                    new WindowInteropHelper(dialog).Owner = hWnd;
                    dialog.ShowDialog();
                    // The choice is read after the dialog closes. One choice opens the default
                    // download address; the other starts the standalone Update Manager for the
                    // same group and user.
                    if (dialog.SelectedOption == ExpireOptionSelected.GotoDownload)
                    {
                        Process.Start(Constants.DefaultTSUri);
                    }
                    else if (dialog.SelectedOption == ExpireOptionSelected.GotoUpdateManager)
                    {
                        FileOperations.LaunchUpdateManagerApp(groupID, userName);
                    }
                    break;
                case ExpireState.UpdateRollback:
                    var warning = new RollbackWarning();
                    new WindowInteropHelper(warning).Owner = hWnd;
                    warning.ShowDialog();
                    break;
            }
            return state;
        }

        public void Uninit()
        {
            _downloadHelper?.Stop();
        }

        /// <summary>
        /// Copies PatchInstaller.exe into the patch folder and starts it there with the arguments.
        /// </summary>
        internal static bool StartPatchInstaller(InstallerEx installer, string arguments)
        {
            // The copy must succeed first because the executable is started from the patch folder.
            if (!installer.CopyInstaller())
            {
                return false;
            }

            try
            {
                // With UseShellExecute false the executable starts directly, with the patch folder
                // as its working directory. The returned Process is disposed at once, so its exit
                // is not awaited.
                Process.Start(new ProcessStartInfo(Path.Combine(installer.PatchInstallFolder, Constants.INSTALLER), arguments)
                {
                    WorkingDirectory = installer.PatchInstallFolder,
                    UseShellExecute = false
                }).Dispose();
                return true;
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// Called when an automatic download has finished: a rebased package gets its record, and
        /// the user is told that the update is downloaded.
        /// </summary>
        private void CheckForUpdateforRebase(string msgPath)
        {
            try
            {
                var info = new MSPFileInfo(msgPath);
                // A GUID string from the service that cannot be parsed throws here and is logged.
                UpdateInfo ui = _serverUpdates?.FirstOrDefault(u => new Guid(u.GUID) == info.UpdateCode);
                // A record is made only for a rebased package whose update code appears in the
                // last service list. Without an earlier check the list is null and no record is
                // made.
                if (info.IsRebased && ui != null)
                {
                    _installer.CreateRebaseRecord(info, ui);
                }
            }
            catch (Exception e)
            {
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            // This runs outside the try, so the user hears of the download even when the record
            // step failed.
            ShowBalloon(ReportedState.Downloaded);
        }

        private void ShowBalloon(ReportedState state)
        {
            // Each call shows a new balloon carrying the current message number.
            new TrayBalloon { MSG = _msg, TypeOfReport = state }.Show();
        }
    }
}
