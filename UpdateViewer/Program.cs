using System;
using QuadaRo.Update;

namespace QuadaRo.UpdateViewer
{
    /// <summary>
    /// The Update Manager on its own: UpdateViewer.exe -g group -u "user", as
    /// FileOperations.LaunchUpdateManagerApp starts it. The product code and the service endpoint
    /// come from UpdateViewer.exe.config, as in the platform's configuration.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            int groupId = 0;
            string userName = string.Empty;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-g")
                {
                    groupId = int.Parse(args[i + 1]);
                }
                else if (args[i] == "-u")
                {
                    userName = args[i + 1];
                }
            }

            var helper = new UpdateHelper();
            helper.Init(0);
            int result = helper.DisplayView(groupId, userName, false, IntPtr.Zero, 0);
            helper.Uninit();
            return result;
        }
    }
}
