using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuadaRo.Update;
using QuadaRo.Update.Model;
using QuadaRo.Update.Utils;
using Xunit;

namespace QuadaRo.UpdateTests
{
    [Collection("Installation")]
    public class ServiceTests : IDisposable
    {
        private readonly Installation _installation = new Installation();

        public void Dispose() => _installation.Dispose();

        /// <summary>
        /// The service's updates for base build 5678: each a patch whose sequence is its version.
        /// </summary>
        private void StartService(params string[] versions)
        {
            // The version "own" becomes an update whose GUID is the product code. The two Replace
            // calls then turn its version and sequence in the XML text into 8.8.1234.5699.
            _installation.StartService(new XElement("Catalog", versions.Select(v => new XElement("Update",
                new XElement("Name", "Update " + v), new XElement("Version", v), new XElement("BaseBuild", Installation.BaseVersion),
                new XElement("SequenceNo", v), new XElement("GUID", v == "own" ? Installation.ProductCode : Guid.NewGuid().ToString("B")),
                new XElement("DownloadURL", "http://127.0.0.1/" + v + ".msp"), new XElement("IsPatch", true)))).ToString()
                .Replace("<Version>own</Version>", "<Version>8.8.1234.5699</Version>").Replace("<SequenceNo>own</SequenceNo>", "<SequenceNo>8.8.1234.5699</SequenceNo>"));
        }

        private System.Collections.Generic.KeyValuePair<System.Collections.Generic.List<QuadaRo.Update.Services.UpdateInfo>, MSPFileInfo> CheckLatest()
        {
            var installer = new InstallerEx(Installation.ProductCode);
            // Asks for group "1" with the installer's own base and current versions. The result
            // pairs the list of service updates, as Key, with a local patch, as Value.
            return installer.CheckLatestUpdates(Installation.ProductCode, "1", "user", installer.BaseVersion, installer.CurrentVersion, Installation.RtmBuild);
        }

        [Fact]
        public void CheckForUpdatesWritesTheServiceUpdatesAndTheDownloadedPatch()
        {
            StartService("8.8.1234.5679", "8.8.1234.5680");
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5680");
            var helper = new UpdateHelper();
            helper.Init(0);

            helper.CheckForUpdates(1, "user", false);

            XElement file = XElement.Load(Path.Combine(_installation.PatchFolder, Constants.AVAILABLE_UPDATES_XML));
            Assert.Equal(new[] { "8.8.1234.5680", "8.8.1234.5679" },
                file.Element("Available_Updates").Elements("Update").Select(u => (string)u.Element("SequenceNo")));
            Assert.Equal("8.8.1234.5680", (string)file.Element("Downloaded_Updates").Element("Update").Element("Sequence"));
        }

        [Fact]
        public void UpdateManagerListsInstalledDownloadedAndOfferedDeployments()
        {
            StartService("8.8.1234.5680", "8.8.1234.5681");
            _installation.Register(_installation.MakePatch(_installation.Root, "8.8.1234.5679"));
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5680");
            var model = new UpdateModel(new InstallerEx(Installation.ProductCode));

            model.Load(1, "user");

            Assert.Equal(new[]
            {
                "1.0.0.0 Applied Unavailable False", "8.8.1234.5679 Applied Remove True",
                "8.8.1234.5680 NotAppliedDownloaded Apply False", "8.8.1234.5681 Available Download False"
            }, model.Deployments.Select(d => $"{d.Sequence} {d.State} {d.Action} {d.IsCurrent}"));
            // These two versions are exactly the rows listed above in the Applied state.
            Assert.Equal(new[] { new Version("1.0.0.0"), new Version("8.8.1234.5679") }, model.InstalledDeployment);
        }

        [Fact]
        public void DownloadNewerThanTheServiceHidesTheServiceList()
        {
            StartService("8.8.1234.5679");
            // The downloaded 5690 is newer than the service's 5679, so the service list comes back
            // null and the local patch is returned on its own.
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5690");

            var latest = CheckLatest();
            Assert.Null(latest.Key);
            Assert.Equal(new Version("8.8.1234.5690"), latest.Value.Sequence);
        }

        [Fact]
        public void TheOtherVersionsCheckTakesAnEmptyServiceListAsNoUpdates()
        {
            // A catalog with no Update elements, so the service returns an empty list.
            StartService();

            // This check goes through File.Updates rather than InstallerEx, and for an empty
            // service list it must give a null Key rather than an empty one.
            Assert.Null(QuadaRo.Update.File.Updates.CheckLatestUpdates(Installation.ProductCode, "1", "user", Installation.BaseVersion,
                Installation.BaseVersion, Installation.RtmBuild).Key);
        }

        [Fact]
        public void HideUpdatesAfterPatchHidesTheLaterUpdates()
        {
            StartService("8.8.1234.5681");
            Assert.Single(CheckLatest().Key);

            // The patching ini goes into CommonPatchingFolder under the test's own home folder.
            // The same check then drops the 5681 it returned just before.
            File.WriteAllText(Path.Combine(_installation.Root, "home", "CommonPatchingFolder", Constants.PATCHING_INI), "[Patching]\nHideUpdatesAfterPatch=1\n");

            Assert.Null(CheckLatest().Key);
        }

        [Fact]
        public void TheProductsOwnCodeIsDropped()
        {
            StartService("8.8.1234.5681", "own");

            // The own update, 8.8.1234.5699, would sort first, but its GUID equals the product
            // code, so only 5681 is kept.
            Assert.Equal(new[] { "8.8.1234.5681" }, CheckLatest().Key.Select(u => u.Version));
        }
    }
}
