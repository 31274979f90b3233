// Stand-in for the vendor's update service (a server not to be had): hosts the component's
// IUpdateService contract with ServiceHost + BasicHttpBinding and answers from a catalog XML file.
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace UpdateServiceStub
{
    internal static class Program
    {
        // Usage: mono UpdateService.exe [Address=http://127.0.0.1:8731/UpdateService] [Catalog=path]
        private static int Main(string[] args)
        {
            string address = ConfigurationManager.AppSettings["Address"] ?? "http://127.0.0.1:8731/UpdateService";
            string catalog = ConfigurationManager.AppSettings["Catalog"] ?? "catalog.xml";
            catalog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, catalog);

            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                string key = eq > 0 ? arg.Substring(0, eq) : "";
                string value = eq > 0 ? arg.Substring(eq + 1) : "";
                if (key.Equals("Address", StringComparison.OrdinalIgnoreCase))
                    address = value;
                else if (key.Equals("Catalog", StringComparison.OrdinalIgnoreCase))
                    catalog = Path.GetFullPath(value);
                else
                {
                    Console.Error.WriteLine($"Unknown argument '{arg}'. Usage: UpdateService.exe [Address=URL] [Catalog=PATH]");
                    return 2;
                }
            }

            if (!File.Exists(catalog))
            {
                Console.Error.WriteLine($"Catalog not found: {catalog}");
                return 1;
            }

            var host = new ServiceHost(new UpdateService(catalog), new Uri(address));
            host.AddServiceEndpoint(typeof(QuadaRo.Update.Services.IUpdateService), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine($"UpdateService listening on {address} (catalog {catalog})");

            // Runs until the process is killed; standing alone in the background it has no stdin to watch.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
