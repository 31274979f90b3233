using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using QuadaRo.Update;
using QuadaRo.Update.Dialogs;
using QuadaRo.Update.Enums;
using QuadaRo.Update.IniInfo;
using QuadaRo.Update.Model;
using QuadaRo.Update.Utils;
using TsShareNet;
using Xunit;

namespace QuadaRo.UpdateTests
{
    [Collection("Installation")]
    public class DownloadTests : IDisposable
    {
        private readonly Installation _installation = new Installation();
        private readonly DownloadHelperModel _downloads;

        public DownloadTests()
        {
            var installer = new InstallerEx(Installation.ProductCode);
            // LogsFolder is set through the type, so it is shared by every test; the
            // failed-download test reads the BITS log from this same folder.
            FileOperations.LogsFolder = installer.LogsFolder;
            _downloads = new DownloadHelperModel(installer);
        }

        public void Dispose()
        {
            // The model is stopped before the Installation is disposed, and disposing kills the
            // service process if StartService ran.
            _downloads.Stop();
            _installation.Dispose();
        }

        private static DeploymentModel Item(string url)
        {
            // Each item gets a fresh GUID, but FullVersion is always 8.8.1234.5679, so two items
            // made here share the version that Contains is asked about.
            return new DeploymentModel { Name = "Update 1", GUID = Guid.NewGuid().ToString("B"), URL = new Uri(url), FullVersion = new Version("8.8.1234.5679"),
                State = UpdateItemState.Available, Action = UpdateItemAction.Download };
        }

        [Fact]
        public void DownloadedFileLandsInThePatchFolderReadyToApply()
        {
            string source = Path.Combine(_installation.Root, "update1.msp");
            // 300000 zero bytes; the copy in the patch folder is compared with this file byte for
            // byte below.
            File.WriteAllBytes(source, new byte[300000]);
            DeploymentModel item = Item(new Uri(source).AbsoluteUri);

            _downloads.Start(item, true);
            Installation.PumpUntil(() => item.Action == UpdateItemAction.Apply);

            Assert.Equal(UpdateItemState.NotAppliedDownloaded, item.State);
            Assert.Equal(100, item.Progress);
            // The file keeps the name from its URL and lands in the installation's data/Patches
            // folder.
            Assert.Equal(Path.Combine(_installation.PatchFolder, "update1.msp"), item.Path);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(item.Path));
            Assert.True(_downloads.DownloadCompleted);

            // Once the finished job is dropped, the same version can be downloaded again.
            Installation.PumpUntil(() => !_downloads.Contains(item.FullVersion));
            DeploymentModel again = Item(new Uri(source).AbsoluteUri);
            _downloads.Start(again, true);
            Installation.PumpUntil(() => again.Action == UpdateItemAction.Apply);
            Assert.Equal(UpdateItemState.NotAppliedDownloaded, again.State);
        }

        [Fact]
        public void CancelEndsARunningDownload()
        {
            // A server that sends the headers and a little of the body, then keeps the download running.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (Socket client = listener.AcceptSocket())
                {
                    // Content-Length promises 10000000 bytes while only 1000 are sent, and the
                    // five-second sleep holds the connection open past the Cancel call below.
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 10000000\r\n\r\n" + new string('x', 1000)));
                    Thread.Sleep(5000);
                }
            }) { IsBackground = true }.Start();
            // Listening on port 0 lets the system pick a free port, which is read back here from
            // LocalEndpoint.
            DeploymentModel item = Item($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/update1.msp");

            _downloads.Start(item);
            Installation.PumpUntil(() => item.State == UpdateItemState.Downloading);
            // The state is checked as soon as Cancel returns, with no pumping. The item must be
            // back to Available with zero progress, gone from the model, and no partial file may
            // remain in the patch folder.
            _downloads.Cancel(item);

            Assert.Equal(UpdateItemState.Available, item.State);
            Assert.Equal(0, item.Progress);
            Assert.False(_downloads.Contains(item.FullVersion));
            Assert.Empty(Directory.GetFiles(_installation.PatchFolder));
            listener.Stop();
        }

        [Fact]
        public void FailedDownloadIsReportedAndLogged()
        {
            // A file URI under the test root that is never created, so the download must fail.
            string missing = new Uri(Path.Combine(_installation.Root, "missing.msp")).AbsoluteUri;
            DeploymentModel item = Item(missing);

            _downloads.Start(item);
            Installation.PumpUntil(() => item.State == UpdateItemState.DownloadError);

            Assert.Equal(UpdateItemState.DownloadError, item.State);
            Assert.Contains(missing, File.ReadAllText(Path.Combine(FileOperations.LogsFolder, Constants.BITS_LOG)));
        }

        [Fact]
        public void AutomaticDownloadOfARebasedPatchRecordsItsBaseBuild()
        {
            // The rebased package carries its own version; the service offers it under another one.
            string patch = _installation.MakePatch(_installation.Root, "8.8.1234.5679", "ISREBASED=True");
            // The catalog offers version 8.8.1234.5680 with sequence 8.8.1234.5679, using the
            // package's own update code as its GUID; the package itself carries version
            // 8.8.1234.5679.
            _installation.StartService(new XElement("Catalog", new XElement("Update", new XElement("Name", "Update 1"),
                new XElement("Version", "8.8.1234.5680"), new XElement("BaseBuild", Installation.BaseVersion), new XElement("SequenceNo", "8.8.1234.5679"),
                new XElement("GUID", new MSPFileInfo(patch).UpdateCode.ToString("B")), new XElement("DownloadURL", new Uri(patch).AbsoluteUri),
                new XElement("IsPatch", true))).ToString());
            var helper = new UpdateHelper();
            helper.Init(0);

            helper.CheckForUpdates(1, "user", true);
            string updates = Path.Combine(QuadaRoEnvironment.GetFolderPath(SpecialFolder.UserSettings), "Updates", "Updates.ini");
            Installation.PumpUntil(() => File.Exists(updates));
            helper.Uninit();

            // IniFile.Read is given the package version 8.8.1234.5679 and the base build
            // 8.8.1234.5678, and it must return 8.8.1234.5680, the version the service offered the
            // package under.
            Assert.Equal("8.8.1234.5680", new IniFile(updates).Read("8.8.1234.5679", Installation.BaseVersion));
        }
    }
}
