using System;
using System.IO;
using QuadaRo.Update;
using QuadaRo.Update.Utils;
using Xunit;

namespace QuadaRo.UpdateTests
{
    [Collection("Installation")]
    public class InstallerTests : IDisposable
    {
        private readonly Installation _installation = new Installation();

        public void Dispose() => _installation.Dispose();

        [Fact]
        public void InitSetsUpForTheInstalledProductAndItsPatches()
        {
            _installation.Register(_installation.MakePatch(_installation.Root, "8.8.1234.5679"));
            _installation.Register(_installation.MakePatch(_installation.Root, "8.8.1234.5680"));

            // Init takes 0 here; the versions it sets are static on UpdateHelper and are read
            // right after.
            new UpdateHelper().Init(0);

            Assert.Equal(Installation.BaseVersion, UpdateHelper.BaseVersion);
            // Of the two registered patches, the higher one, 8.8.1234.5680, is the current
            // version, while the base stays at 8.8.1234.5678.
            Assert.Equal("8.8.1234.5680", UpdateHelper.CurrentVersion);
            Assert.Equal(_installation.PatchFolder, new InstallerEx(Installation.ProductCode).PatchInstallFolder);
        }

        [Fact]
        public void RebasedPatchBecomesTheBaseVersion()
        {
            // A rebased patch of 8.8.1300.1 must replace 8.8.1234.5678 as the base version, and
            // the installer must report a rebase build.
            _installation.Register(_installation.MakePatch(_installation.Root, "8.8.1300.1", "ISREBASED=True"));

            var installer = new InstallerEx(Installation.ProductCode);

            Assert.Equal("8.8.1300.1", installer.BaseVersion);
            Assert.True(installer.IsRebaseBuild);
        }

        [Fact]
        public void PatchMetadataAndQuadaRoKeysAreRead()
        {
            // The assertions map these values: AllowRemoval=0 gives Removable false,
            // DEPLOYED=2024-03-03 gives that date, the ISBAD and ISCRITICAL strings give bools,
            // and the missing ISREBASED gives IsRebased false.
            string path = _installation.MakePatch(_installation.Root, "8.8.1234.5679", "DisplayName=Update 1", "AllowRemoval=0",
                "MoreInfoURL=http://127.0.0.1/notes", "DEPLOYED=2024-03-03", "ISBAD=False", "ISCRITICAL=True", "UPDATENUM=7",
                "FULLBASEVERSION=8.8.1234.5600", "DeploymentType=4");

            var info = new MSPFileInfo(path);

            Assert.Equal("Update 1", info.DisplayName);
            Assert.False(info.Removable);
            Assert.Equal(new Version("8.8.1234.5679"), info.Sequence);
            Assert.Equal(new Uri("http://127.0.0.1/notes"), info.DescriptionURL);
            Assert.Equal(new Guid(Installation.ProductCode), info.TargetProductCode);
            Assert.Equal("8.8.1234.5679", info.Version);
            Assert.Equal(Installation.RtmBuild, info.RTMBuild);
            Assert.Equal(new DateTime(2024, 3, 3), info.Deployed);
            Assert.True(info.IsCritical && !info.IsBad && !info.IsRebased);
            Assert.Equal(7, info.UpdateNum);
            Assert.Equal("8.8.1234.5600", info.FullBaseVersion);
            Assert.Equal(4, info.DeploymentType);
        }

        [Fact]
        public void ApplicableLocalPatchIsTheNewestDownloadForThisBuildNotInstalled()
        {
            // Four patches sit in the patch folder. 5679 is installed, 5681 and 5680 are
            // downloaded for RTM build 5678, and 5690 carries RTMBUILD 9999. The applicable one
            // must be 5681, the highest that is neither installed nor for another build.
            string installed = _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5679");
            _installation.Register(installed);
            string newest = _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5681");
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5680");
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5690", "RTMBUILD=9999");
            var installer = new InstallerEx(Installation.ProductCode);

            Assert.Equal(newest, installer.GetApplicableLocalPatch(Installation.ProductCode, Installation.RtmBuild).Path);

            // With 5681 and 5680 deleted, only the installed 5679 and the build-9999 patch 5690
            // remain, so no patch applies and the result is null.
            File.Delete(newest);
            File.Delete(Path.Combine(_installation.PatchFolder, "8.8.1234.5680.msp"));
            Assert.Null(installer.GetApplicableLocalPatch(Installation.ProductCode, Installation.RtmBuild));
        }
    }
}
