using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using QuadaRo.Update;
using QuadaRo.Update.Utils;
using Xunit;

namespace QuadaRo.UpdateTests
{
    [Collection("Installation")]
    public class ApplyTests : IDisposable
    {
        private readonly Installation _installation = new Installation();

        public void Dispose() => _installation.Dispose();

        [Fact]
        public void ApplyDownloadedUpdateInstallsThePatch()
        {
            // An English platform: CopyInstaller copies no satellite resources for English.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            _installation.MakePatch(_installation.PatchFolder, "8.8.1234.5679");
            var helper = new UpdateHelper();
            helper.Init(0);

            Assert.True(helper.DowloadedUpdateReadyToApply());
            Assert.True(helper.ApplyDownloadedUpdate());

            // PatchInstaller.exe runs on its own: wait until the installer stand-in records the patch.
            string state = Environment.GetEnvironmentVariable("QUADARO_MSI_STATE");
            // Polls at most 300 times at 100 ms, about 30 seconds, and then runs the assertions
            // below whether or not a patch line appeared.
            for (int i = 0; i < 300 && !File.ReadAllLines(state).Any(l => l.StartsWith("patch")); i++)
            {
                Thread.Sleep(100);
            }
            var installer = new InstallerEx(Installation.ProductCode);
            Assert.Equal("8.8.1234.5679", installer.CurrentVersion);
            Assert.Contains(new Version("8.8.1234.5679"), installer.InstalledUpdates.Keys);
        }
    }
}
