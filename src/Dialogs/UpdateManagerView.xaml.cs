/*
 * Builds the Update Manager window from an UpdateModel loaded for the group and user, and hands
 * the deployment list and the shared download helper to the update panel and the pre-release
 * section. It may also start downloading the newest offered entry at once. The panel calls back
 * into the Prepare methods, and each path that succeeds ends in Finish, which launches the patch
 * installer and closes the dialog with ActionType set for the caller.
 */
using System;
using System.Linq;
using System.Windows;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Model;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Dialogs
{
    /// <summary>
    /// The Update Manager window: the deployment list and the pre-release section. Applying,
    /// installing or rolling back starts PatchInstaller.exe, sets ActionType and ends the dialog with true.
    /// </summary>
    public partial class UpdateManagerView : Window
    {
        private readonly InstallerEx _installer;

        public UpdateManagerView(InstallerEx installer, DownloadHelperModel downloadHelper, int groupId, string userName, bool downloadAvailable)
        {
            InitializeComponent();
            // Arabic UI cultures get a right-to-left layout; every other language keeps the
            // default direction.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            _installer = installer;
            var model = new UpdateModel(installer);
            model.Load(groupId, userName);

            updatePanel.DownloadHelper = downloadHelper;
            updatePanel.WindowParent = this;
            updatePanel.Deployments = model.Deployments;
            updatePanel.InstalledDeployment = model.InstalledDeployment;

            betaSection.DownloadHelper = downloadHelper;
            betaSection.WindowParent = this;
            // The pre-release section shows only the alpha or beta entry with the highest
            // FullVersion. When there is none, the section is collapsed.
            betaSection.DataContext = model.Deployments
                .Where(d => d.DeploymentType == (int)DeploymentTypeEnum.Alpha || d.DeploymentType == (int)DeploymentTypeEnum.Beta)
                .OrderBy(d => d.FullVersion).LastOrDefault();
            betaSection.Visibility = betaSection.DataContext == null ? Visibility.Collapsed : Visibility.Visible;

            // Only entries still offered by the service count here. For example, with 2.1 and 2.3
            // available, 2.3 is downloaded when the caller asked for a download.
            DeploymentModel newest = model.Deployments.Where(d => d.State == UpdateItemState.Available).OrderBy(d => d.FullVersion).LastOrDefault();
            if (downloadAvailable && newest != null)
            {
                downloadHelper.Start(newest);
            }
        }

        public DialogReturnType ActionType { get; set; }

        /// <summary>
        /// A full build is installed rather than patched.
        /// </summary>
        public void PrepareToStartInstall(DeploymentModel item)
        {
            Finish(DialogReturnType.Install, "\"" + item.Path + "\"");
        }

        public void PrepareToApplyPatch(DeploymentModel item)
        {
            // An entry that is not a patch skips the backup prompt and is installed as a full
            // build.
            if (!item.IsPatch)
            {
                PrepareToStartInstall(item);
                return;
            }

            var prompt = new BackupPromptWindow { Owner = this };
            if (prompt.ShowDialog() != true)
            {
                return;
            }

            // Choosing preferences in the prompt closes this dialog with the Preferences action
            // and launches no installer.
            if (prompt.LaunchPreferences)
            {
                ActionType = DialogReturnType.Preferences;
                DialogResult = true;
                return;
            }
            Finish(DialogReturnType.Apply, "\"" + item.Path + "\"");
        }

        public void PrepareToRollbackPatch(DeploymentModel current, DeploymentModel item)
        {
            var warning = new ELWarningWindow { Owner = this };
            warning.VersionFromName = current?.Name;
            // The rollback target is the applied entry with the highest Sequence below the removed
            // item's. When there is none, the name stays null.
            warning.VersionToName = updatePanel.Deployments
                .Where(d => d.State == UpdateItemState.Applied && d.Sequence < item.Sequence)
                .OrderBy(d => d.Sequence).LastOrDefault()?.Name;
            if (warning.ShowDialog() == true)
            {
                Finish(DialogReturnType.RollBack, "-remove \"" + item.Path + "\"");
            }
        }

        private void Finish(DialogReturnType actionType, string installerArguments)
        {
            // If the installer cannot be copied or started, the dialog stays open and ActionType
            // keeps its previous value.
            if (UpdateHelper.StartPatchInstaller(_installer, installerArguments))
            {
                ActionType = actionType;
                DialogResult = true;
            }
        }
    }
}
