// Stand-in for the platform's PatchInstaller.exe: `PatchInstaller.exe "<patch.msp>"` applies the patch,
// `PatchInstaller.exe -remove "<patch.msp>"` removes it from the product it targets. Exit code 0 on success.
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

static class Program
{
    static int Main(string[] args)
    {
        try
        {
            bool remove = args.Length == 2 && args[0] == "-remove";
            if (args.Length != (remove ? 2 : 1))
                throw new ArgumentException("usage: PatchInstaller.exe [-remove] <patch.msp>");
            string patch = args[args.Length - 1];
            Installer.SetInternalUI(InstallUIOptions.Silent);
            if (remove)
            {
                string product;
                using (var package = new PatchPackage(patch))
                    product = package.GetTargetProductCodes()[0];
                Installer.RemovePatches(new[] { patch }, product, null);
            }
            else
            {
                Installer.ApplyPatch(patch, null);
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("PatchInstaller: " + e.Message);
            return 1;
        }
    }
}
