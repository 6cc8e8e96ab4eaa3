using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JALRINIX.Clients.SyncService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Unity;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// The test classes that start the data service in service mode (port 323, and the stand-in data
    /// folder set for the test process) run one after another.
    /// </summary>
    [CollectionDefinition("DataService port")]
    public class DataServicePortCollection
    {
        /// <summary>A port that is free on this machine now, for a stand-in server.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The time zone (Etc/GMT±N) in which it is <paramref name="hour"/> o'clock now, on UTC's date where
        /// the zones reach it: the jobs' night mode and schedules follow the local clock.
        /// </summary>
        public static string TimeZoneWhereItIs(int hour)
        {
            var offset = hour - DateTime.UtcNow.Hour;
            offset = offset < -12 ? offset + 24 : offset;
            return "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset);
        }

        /// <summary>
        /// Reads the started service's output up to the hosting of its WCF services and gives the
        /// container of 010's clients for it.
        /// </summary>
        public static UnityContainer ClientsOfStarted(Process service)
        {
            service.ErrorDataReceived += (s, e) => { };
            service.BeginErrorReadLine();
            var started = new StringBuilder();
            string line;
            while ((line = service.StandardOutput.ReadLine()) != null && !line.Contains("WCF-Dienste auf"))
            {
                started.AppendLine(line);
            }
            Assert.True(line != null, started.ToString());
            service.StandardOutput.ReadToEndAsync();

            var clients = new UnityContainer();
            clients.RegisterInstance<ILogger>(NullLogger.Instance);
            AIT2DataServiceClients.SetupContainer(clients, DataServiceHost.GetServiceUri("localhost"));
            return clients;
        }
    }
}
