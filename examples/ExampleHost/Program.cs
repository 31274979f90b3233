using System;
using System.Windows.Threading;
using QuadaRo.Update;

namespace QuadaRo.ExampleHost
{
    /// <summary>
    /// Does the platform's part: ExampleHost.exe group user. Checks for updates, downloads the
    /// newest one in the background, applies it and prints what each call gave.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            int groupId = int.Parse(args[0]);
            string userName = args[1];

            var helper = new UpdateHelper();
            helper.Init(0);
            Console.WriteLine($"Init: base {UpdateHelper.BaseVersion}, current {UpdateHelper.CurrentVersion}");

            helper.CheckForUpdates(groupId, userName, true);
            Console.WriteLine("CheckForUpdates: done");

            // The download runs on the dispatcher's timer: pump until it is ready, at most a minute.
            var frame = new DispatcherFrame();
            var deadline = DateTime.Now.AddMinutes(1);
            var poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            poll.Tick += (s, e) => frame.Continue = !helper.DowloadedUpdateReadyToApply() && DateTime.Now < deadline;
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();

            bool ready = helper.DowloadedUpdateReadyToApply();
            Console.WriteLine($"DowloadedUpdateReadyToApply: {ready}");
            bool applied = helper.ApplyDownloadedUpdate();
            Console.WriteLine($"ApplyDownloadedUpdate: {applied}");
            helper.Uninit();
            Console.WriteLine("Uninit: done");
            return ready && applied ? 0 : 1;
        }
    }
}
