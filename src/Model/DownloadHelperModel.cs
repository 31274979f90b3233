/*
 * Tracks patch downloads run as background BITS jobs, keyed by each deployment's full version.
 * Start creates a job through BitsManager and records the item and the returned job GUID in two
 * parallel dictionaries that must stay in step, and Cancel and Remove drop both entries together.
 * A 200 ms dispatcher timer polls every tracked job and moves the item's State, Action and
 * Progress along. It finalizes transferred jobs and, for automatic downloads, passes the finished
 * file path to the CheckForUpdateforRebase callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using QuadaRo.Update.Bits;
using QuadaRo.Update.Dialogs;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Model
{
    using File = System.IO.File;

    public class DownloadHelperModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Optional callback that the timer calls with the local file path once an automatic
        /// download has been finalized; when it is null the call is skipped.
        /// </summary>
        public CheckForUpdateforRebase CheckForUpdateforRebase;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both dictionaries share the same version keys: a version is added to each only after its
        /// job is created, and Remove deletes it from both, so the timer's _bitsGuid lookup with a
        /// key from _deploymentsDict depends on that pairing.
        /// </summary>
        private readonly Dictionary<Version, DeploymentModel> _deploymentsDict = new Dictionary<Version, DeploymentModel>();
        private readonly Dictionary<Version, string> _bitsGuid = new Dictionary<Version, string>();
        private readonly InstallerEx _installerEx;
        /// <summary>
        /// Set on every Start and read by the timer, so it reflects the most recent call rather
        /// than the item being finalized.
        /// </summary>
        private bool _isAutoDownload;
        private readonly DispatcherTimer _timer;

        public DownloadHelperModel(InstallerEx installerEx)
        {
            _installerEx = installerEx;

            // Polling begins at construction, before any job exists; a tick over empty
            // dictionaries does nothing.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _timer.Tick += TimerTick;
            _timer.Start();
        }

        public bool DownloadCompleted { get; set; }
        public DeploymentModel CurrentDownloaded { get; private set; }
        public bool IsDownloading { get; set; }

        public void Start(DeploymentModel item, bool bAutoDownloaded = false)
        {
            _isAutoDownload = bAutoDownloaded;
            DownloadCompleted = false;
            IsDownloading = true;
            // Resumes polling in case Stop was called earlier.
            _timer.Start();

            // A tracked version whose file exists and is marked downloaded is not fetched again;
            // the item only switches to Apply. Otherwise the old job is cancelled and both entries
            // are dropped, so the Add calls below cannot hit a duplicate key.
            if (_deploymentsDict.Keys.Contains(item.FullVersion))
            {
                if (File.Exists(_deploymentsDict[item.FullVersion].Path) && _deploymentsDict[item.FullVersion].State == UpdateItemState.NotAppliedDownloaded)
                {
                    item.Action = UpdateItemAction.Apply;
                    return;
                }

                Cancel(item);
                Remove(item.FullVersion);
            }

            char[] buffer = new char[0x40];         //Imports return char* GUID of bits download job.
            // The file name is the URL's last path segment. A path of /patches/p1.msp gives the
            // segments /, patches/ and p1.msp, so the file is saved as p1.msp in the patch install
            // folder.
            var downloadPath = Path.Combine(_installerEx.PatchInstallFolder, item.URL.Segments[item.URL.Segments.Length - 1]);
            var jobDescription = BitsManager.GetBITSJobDescription(item.GUID, item.FullVersion);
            FileOperations.Log(LogLevel.Info, $"DownloadURL:{item.URL}");
            // If the job cannot be created, nothing is recorded and the item keeps its current
            // state.
            if (BitsManager.TSPatchDownload(buffer, buffer.Length, item.URL.ToString(), downloadPath, jobDescription, true))
            {
                var jobGuid = Utility.StringFromCharBuffer(buffer);
                _deploymentsDict.Add(item.FullVersion, item);
                _bitsGuid.Add(item.FullVersion, jobGuid);

                // The job state is read once here; states other than Active or Error are left for
                // the timer.
                var bitsJobState = (BitsJobState)BitsManager.TSPatchStatus(jobGuid);

                if (bitsJobState == BitsJobState.Active)
                {
                    item.Action = UpdateItemAction.CancelDownload;
                    item.State = UpdateItemState.Downloading;
                }

                if (bitsJobState == BitsJobState.Error)
                {
                    FileOperations.LogPatchError(jobGuid, item.URL.ToString());
                    BitsManager.TSPatchDownloadCancel(jobGuid);
                    item.State = UpdateItemState.DownloadError;
                }
            }
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public bool Contains(Version v)
        {
            return _deploymentsDict.Keys.Contains(v);
        }

        public DeploymentModel GetItem(Version v)
        {
            // Returns null for an unknown version instead of throwing.
            return _deploymentsDict.Keys.Contains(v) ? _deploymentsDict[v] : null;
        }

        /// <summary>
        /// Untracked versions are ignored. When the BITS cancel call returns zero, the item and
        /// both entries are left unchanged. Only a non-zero result resets the item to Available
        /// with zero progress and stops tracking it.
        /// </summary>
        public void Cancel(DeploymentModel item)
        {
            if (!_deploymentsDict.Keys.Contains(item.FullVersion))
                return;

            var resp = BitsManager.TSPatchDownloadCancel(_bitsGuid[item.FullVersion]);
            if (resp == 0)
                return;

            item.State = UpdateItemState.Available;
            item.Progress = 0;

            Remove(item.FullVersion);
        }

        private void Remove(Version v)
        {
            _deploymentsDict.Remove(v);
            _bitsGuid.Remove(v);
        }

        #region timer update job/progress/state
        /// <summary>
        /// Runs on the dispatcher thread every 200 ms and handles each tracked job in turn.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            try
            {
                foreach (var vKey in _deploymentsDict.Keys)
                {
                    var item = _deploymentsDict[vKey];
                    var jobGuid = _bitsGuid[vKey];
                    var bitsJobState = (BitsJobState)BitsManager.TSPatchStatus(jobGuid);

                    FileOperations.Log(LogLevel.Info, $"Job<==>{item.Name}");
                    FileOperations.Log(LogLevel.Debug, $"DownloadHelper state: {bitsJobState}");

                    if (bitsJobState == BitsJobState.Transferred)
                    {
                        // Only a successful finalize records the path and completion; otherwise
                        // nothing changes and the next tick checks the job again.
                        if (BitsManager.TSPatchFinalize(jobGuid))
                        {
                            FileOperations.Log(LogLevel.Debug, "Downloadhelper: Timer: TSPatchFinalize");
                            var downloadPath = Path.Combine(_installerEx.PatchInstallFolder, item.URL.Segments[item.URL.Segments.Length - 1]);
                            item.Path = downloadPath;
                            item.Progress = 100;
                            // Action is posted to the dispatcher, so it changes after this tick
                            // returns, while State and Progress are set immediately.
                            Action a = () => { item.Action = UpdateItemAction.Apply; };
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, a);

                            item.State = UpdateItemState.NotAppliedDownloaded;
                            // Only automatic downloads set the completion flags and call the
                            // callback.
                            if (_isAutoDownload)
                            {
                                DownloadCompleted = true;
                                CurrentDownloaded = item;
                                CheckForUpdateforRebase?.Invoke(downloadPath);
                            }
                        }
                    }
                    else if (bitsJobState == BitsJobState.Error)
                    {
                        item.State = UpdateItemState.DownloadError;
                        FileOperations.LogPatchError(jobGuid, item.URL.ToString());
                        BitsManager.TSPatchDownloadCancel(jobGuid);
                    }
                    else if (bitsJobState == BitsJobState.Active)
                    {
                        if (item.State != UpdateItemState.Downloading)
                            item.State = UpdateItemState.Downloading;
                    }

                    // Covers both items that turned Active during this tick and items that were
                    // already downloading.
                    if (item.State == UpdateItemState.Downloading)
                    {
                        var percent = BitsManager.TSPatchDLProgress(jobGuid);
                        // A negative result means no progress is available, and it is skipped.
                        if (percent > -1)
                        {
                            // percent is declared inside the loop, so each posted update carries
                            // its own value.
                            Action a = () => { item.Progress = percent; };
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, a);
                            FileOperations.Log(LogLevel.Debug, $"Downloadhelper: Timer: Downloading [{percent}]");
                        }
                    }
                }

                // The break is required because removing during enumeration would throw on the
                // next step. At most one finished item is dropped per tick, from both
                // dictionaries, so the same version can be started again.
                foreach (var item in _deploymentsDict.Where(o => o.Value.Progress == 100))
                {
                    Remove(item.Key);
                    break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the timer keeps running; any items
                // remaining in that tick are not processed.
                FileOperations.Log(LogLevel.Error, $"Message: {ex.Message}\n\rStack: {ex.StackTrace}");
            }
        }
        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
