// Stand-in for the AIT2 ERP system: serves 012's StatusService v1 and services v1-v6 over the binding
// of the 009 clients (BasicHttpBinding, Hyperion formatter) from the JSON files of a data folder.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace AIT2ErpStandIn
{
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            var baseUri = ConfigurationManager.AppSettings["AIT2Erp.BaseUri"];
            var folder = ConfigurationManager.AppSettings["AIT2Erp.DataFolder"] ?? "Data";
            folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);

            using (ErpServer.Open(baseUri, folder))
            {
                Console.WriteLine($"AIT2-ERP läuft auf {baseUri}, Daten in {folder} (Beenden mit Strg+C).");
                var stop = new ManualResetEventSlim(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
