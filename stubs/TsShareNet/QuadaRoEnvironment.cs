// Stand-in for the platform's shared library TsShareNet (not to be had here): only the folder
// lookup that this component calls. Every folder lies under the QUADARO_HOME environment
// setting, or under the user's local application data when it is not set.
using System;
using System.IO;

namespace TsShareNet
{
    public enum SpecialFolder
    {
        CommonPatchingFolder,
        UserSettings,
        PatchLogsFolder
    }

    public static class QuadaRoEnvironment
    {
        public static string GetFolderPath(SpecialFolder folder)
        {
            string root = Environment.GetEnvironmentVariable("QUADARO_HOME");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuadaRo");
            }
            return Path.Combine(root, folder.ToString());
        }
    }
}
