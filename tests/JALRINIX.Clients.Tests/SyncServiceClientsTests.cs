using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using JALRINIX.Clients.SyncService;
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.StatusService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Unity;
using Xunit;

namespace JALRINIX.Clients.Tests
{
    /// <summary>In-test WCF service standing in for the SyncService's status endpoint.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = false)]
    public class StatusServiceStandIn : IStatusService
    {
        public ServiceStatusEnum Status = ServiceStatusEnum.Online;

        public ServiceModeEnum GetMode() => throw new InvalidOperationException("mode unknown");

        public ServiceStatusEnum GetStatus() => Status;
    }

    public sealed class SyncStatusHost : IDisposable
    {
        public readonly StatusServiceStandIn Service = new StatusServiceStandIn();
        public readonly string BaseUri;
        private readonly ServiceHost _host;

        public SyncStatusHost()
        {
            BaseUri = "net.tcp://localhost:" + FreePort() + "/HD.DataService.WCF/Sync/";
            _host = new ServiceHost(Service);
            _host.AddServiceEndpoint(typeof(IStatusService), new NetTcpBinding(SecurityMode.None), BaseUri + nameof(IStatusService));
            _host.Open();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _host.Close();
    }

    public class SyncServiceClientsTests : IClassFixture<SyncStatusHost>
    {
        private readonly SyncStatusHost _host;

        public SyncServiceClientsTests(SyncStatusHost host) => _host = host;

        private IUnityContainer Container(string uri)
        {
            var container = new UnityContainer();
            container.RegisterInstance<ILogger>(NullLogger.Instance);
            AIT2DataServiceClients.SetupContainer(container, uri);
            return container;
        }

        [Fact]
        public async Task StatusClient_from_container_reads_status_over_net_tcp()
        {
            _host.Service.Status = ServiceStatusEnum.Failing;
            using var client = Container(_host.BaseUri).Resolve<IStatusServiceClient>();

            Assert.Equal(ServiceStatusEnum.Failing, client.GetStatus());
            Assert.Equal(ServiceStatusEnum.Failing, await client.GetStatusAsync());
        }

        [Fact]
        public void Server_fault_becomes_unknown_server_error_and_channel_is_rebuilt()
        {
            using var client = Container(_host.BaseUri).Resolve<IStatusServiceClient>();
            var ex = Assert.Throws<Exception>(() => client.GetMode());
            Assert.Equal("Unbekannter Fehler am Server.", ex.Message);
            Assert.IsAssignableFrom<FaultException>(ex.InnerException);
            // the channel was rebuilt after the fault: the next call works
            Assert.Equal(_host.Service.Status, client.GetStatus());

        }

        [Fact]
        public void Lost_connection_calls_the_configured_handler()
        {
            Exception handled = null;
            ServiceClientConfig.LostConnectionHandler = ex => handled = ex;
            try
            {
                var host = new SyncStatusHost();
                using var client = Container(host.BaseUri).Resolve<IStatusServiceClient>();
                client.GetStatus();
                host.Dispose();
                // a dropped connection shows as a CommunicationException, or under Mono as a timeout
                var ex = Assert.ThrowsAny<Exception>(() => client.GetStatus());
                Assert.Same(ex, handled);
            }
            finally
            {
                ServiceClientConfig.LostConnectionHandler = null;
            }
        }
    }
}
