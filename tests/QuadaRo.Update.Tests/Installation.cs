using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Windows.Threading;

namespace QuadaRo.UpdateTests
{
    /// <summary>
    /// An installed product for the msi.dll stand-in, in a folder of its own: the product code is
    /// the one the test configuration gives UpdateHelper. Packages are made with make-packages.sh.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        public const string BaseVersion = "8.8.1234.5678";
        public const int RtmBuild = 5678;

        private Process _service;

        public Installation()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quadaro-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("QUADARO_HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("QUADARO_MSI_STATE", Path.Combine(Directory.CreateDirectory(Path.Combine(Root, "msi")).FullName, "state.txt"));
            Directory.CreateDirectory(Path.Combine(Root, "home", "PatchLogsFolder"));
            Directory.CreateDirectory(Path.Combine(Root, "home", "CommonPatchingFolder"));

            string product = Path.Combine(Root, "product.msi");
            Packages("product", product, ProductCode, BaseVersion, Path.Combine(Root, "data"));
            Packages("register", Environment.GetEnvironmentVariable("QUADARO_MSI_STATE"), product);
            // The base installer that InstallerEx reads the base version from.
            File.Copy(product, Path.Combine(Directory.CreateDirectory(Path.Combine(Root, "data", "Install")).FullName, "install.msi"));
            Directory.CreateDirectory(PatchFolder);
        }

        public static string ProductCode => ConfigurationManager.AppSettings["ProductCode"];

        public string Root { get; }

        public string PatchFolder => Path.Combine(Root, "data", "Patches");

        /// <summary>
        /// A patch of this product for base build 5678: sequence and version are both the build given.
        /// </summary>
        public string MakePatch(string folder, string version, params string[] values)
        {
            string path = Path.Combine(folder, version + ".msp");
            Packages(new[] { "patch", path, ProductCode, Guid.NewGuid().ToString("B").ToUpperInvariant(),
                "Sequence=" + version, "VERSION=" + version, "RTMBUILD=" + RtmBuild }.Concat(values).ToArray());
            return path;
        }

        public void Register(string package)
        {
            Packages("register", Environment.GetEnvironmentVariable("QUADARO_MSI_STATE"), package);
        }

        /// <summary>
        /// Starts the update service stand-in at the test configuration's endpoint with this catalog.
        /// </summary>
        public void StartService(string catalogXml)
        {
            string catalog = Path.Combine(Root, "catalog.xml");
            File.WriteAllText(catalog, catalogXml);
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            _service = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateService.exe"),
                $"Address={client.Endpoints[0].Address} Catalog={catalog}") { UseShellExecute = false, RedirectStandardOutput = true });
            _service.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Runs the dispatcher (and so the download timer) until the condition holds, at most 20 seconds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            var frame = new DispatcherFrame();
            var deadline = DateTime.Now.AddSeconds(20);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += (s, e) => frame.Continue = !condition() && DateTime.Now < deadline;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        public void Dispose()
        {
            if (_service != null)
            {
                _service.Kill();
                _service.WaitForExit();
            }
        }

        private static void Packages(params string[] args)
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "make-packages.sh");
            var run = Process.Start(new ProcessStartInfo("bash", string.Join(" ", new[] { script }.Concat(args).Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardError = true });
            string error = run.StandardError.ReadToEnd();
            run.WaitForExit();
            if (run.ExitCode != 0)
            {
                throw new InvalidOperationException(error);
            }
        }
    }
}
