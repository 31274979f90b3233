/*
 * Builds the Update Manager's list in three passes. Installed packages come first, then downloaded
 * but unapplied ones, then what the service offers that neither pass already holds by Sequence. A
 * failed service call leaves the offered list empty, so the local passes still run.
 * InstalledDeployment collects the installed Sequence values alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuadaRo.Update.Dialogs;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Services;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Model
{
    /// <summary>
    /// The Update Manager's list: the deployments installed, downloaded and offered by the service.
    /// </summary>
    public class UpdateModel
    {
        private readonly InstallerEx _installer;

        public UpdateModel(InstallerEx installer)
        {
            _installer = installer;
        }

        public UpdateItemList Deployments { get; } = new UpdateItemList();

        public VersionList InstalledDeployment { get; } = new VersionList();

        public void Load(int groupId, string userName)
        {
            // The revision part of the base version serves as the RTM build: base 5.0.0.1200 gives
            // 1200.
            int rtmBuild = new Version(_installer.BaseVersion).Revision;
            List<UpdateInfo> offered = null;
            try
            {
                offered = _installer.CheckLatestUpdates(_installer.ProductCode, groupId.ToString(), userName,
                    _installer.BaseVersion, _installer.CurrentVersion, rtmBuild).Key;
            }
            catch (Exception e)
            {
                // Without the service the installed and downloaded deployments are still listed.
                FileOperations.Log(LogLevel.Error, string.Format("Error: {0}{1}Stack: {2}", e.Message, Environment.NewLine, e.StackTrace));
            }
            // A null result and a caught failure both become an empty list, so the later passes
            // need no null checks.
            offered = offered ?? new List<UpdateInfo>();

            // The last installed package in the dictionary's enumeration order is marked current.
            // With none installed, no entry is marked.
            MSPFileInfo current = _installer.InstalledUpdates.Values.LastOrDefault();
            foreach (MSPFileInfo installed in _installer.InstalledUpdates.Values)
            {
                // An installed entry offers removal only when its package is removable; otherwise
                // it offers no action.
                DeploymentModel item = FromPackage(installed, UpdateItemState.Applied,
                    installed.Removable ? UpdateItemAction.Remove : UpdateItemAction.Unavailable);
                item.IsCurrent = installed == current;
                Deployments.Add(item);
                InstalledDeployment.Add(installed.Sequence);
            }

            // Downloaded installers (.exe) are known by the file name their address ends in.
            Dictionary<string, UpdateInfo> exePatches = offered.Where(ui => !ui.IsPatch)
                .ToDictionary(ui => new Uri(ui.DownloadURL).Segments.Last().ToLowerInvariant());
            // The downloaded-package lookup receives the non-patch offers keyed by the lower-cased
            // last segment of their address, so an address ending in /Setup.EXE is keyed
            // setup.exe.
            foreach (MSPFileInfo downloaded in _installer.GetDownloadedPatches(_installer.ProductCode, rtmBuild, exePatches).Values)
            {
                Deployments.Add(FromPackage(downloaded, UpdateItemState.NotAppliedDownloaded, UpdateItemAction.Apply));
            }

            // An offer is skipped when any listed entry has the same Sequence, so an installed or
            // downloaded 5.1.2 hides the service's 5.1.2.
            foreach (UpdateInfo ui in offered.Where(ui => Deployments.All(d => d.Sequence != new Version(ui.SequenceNo))))
            {
                Deployments.Add(FromService(ui));
            }
        }

        public static DeploymentModel FromService(UpdateInfo ui)
        {
            // A missing or relative description address leaves DescriptionURL null instead of
            // throwing. The download address, version and sequence are parsed strictly and throw
            // on bad text.
            Uri.TryCreate(ui.DescriptionURL, UriKind.Absolute, out Uri descriptionUrl);
            return new DeploymentModel
            {
                Name = ui.Name,
                GUID = ui.GUID,
                URL = new Uri(ui.DownloadURL),
                DescriptionURL = descriptionUrl,
                FullVersion = new Version(ui.Version),
                Sequence = new Version(ui.SequenceNo),
                DeploymentType = ui.DeploymentType,
                IsPatch = ui.IsPatch,
                State = UpdateItemState.Available,
                Action = UpdateItemAction.Download
            };
        }

        private static DeploymentModel FromPackage(MSPFileInfo info, UpdateItemState state, UpdateItemAction action)
        {
            return new DeploymentModel
            {
                Name = info.DisplayName,
                GUID = info.UpdateCode.ToString("B"),
                DescriptionURL = info.DescriptionURL,
                FullVersion = info.Version != null ? new Version(info.Version) : info.Sequence,
                Sequence = info.Sequence,
                Path = info.Path,
                DeploymentType = info.DeploymentType,
                IsPatch = info.Path.EndsWith("msp", StringComparison.OrdinalIgnoreCase),
                State = state,
                Action = action
            };
        }
    }
}
