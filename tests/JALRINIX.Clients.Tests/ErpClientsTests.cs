using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.StatusService.v1;
using Unity;
using Xunit;
using ApoInfoV9 = JALRINIX.Contracts.ERP.Service.v9.IApothekenInfoServiceQuery;

namespace JALRINIX.Clients.Tests
{
    /// <summary>Stand-in for the ERP data service's status endpoint, answering with a set status.</summary>
    public class ErpStatusStandIn : IStatusService
    {
        public ServiceStatusEnumV1 Status;
        public ServiceModeEnumV1 GetMode() => ServiceModeEnumV1.AIT2;
        public ReadOnlyCollection<int> GetSupportedStatusContractVersions() => new ReadOnlyCollection<int>(new[] { 1 });
        public ReadOnlyCollection<int> GetSupportedContractVersions() => new ReadOnlyCollection<int>(new[] { 9 });
        public ServiceStatusEnumV1 GetStatus() => Status;
    }

    public class ErpClientsTests
    {
        private static ApoInfoV9 Client(ServiceStatusEnumV1 status, string uri)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IStatusService>(new ErpStatusStandIn { Status = status });
            JALRINIX.Clients.ERP.Service.v9.DataServiceClients.SetupContainer(container, uri, false);
            return container.Resolve<ApoInfoV9>();
        }

        private static string Nowhere()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://localhost:" + port + "/HD.DataService.WCF/ERP/";
        }

        [Theory]
        [InlineData(ServiceStatusEnumV1.NotConnected, typeof(ErpDataServiceLoadingException))]
        [InlineData(ServiceStatusEnumV1.RedundandService, typeof(ErpDataServiceNotReadyException))]
        [InlineData(ServiceStatusEnumV1.Connected, typeof(LostWCFRemoteException))]
        public void Call_is_gated_by_service_status_and_lost_connection_is_translated(ServiceStatusEnumV1 status, Type expected)
        {
            Exception handled = null;
            ServiceClientConfig.LostConnectionHandler = ex => handled = ex;
            try
            {
                var client = Client(status, Nowhere());
                var ex = Assert.ThrowsAny<Exception>(() => client.GetGeneralInfo());
                Assert.IsType(expected, ex);
                // the lost-connection handler sees the cause before the wrapper is thrown
                Assert.Equal(expected == typeof(LostWCFRemoteException) ? ex.InnerException : null, handled);
                ((IDisposable)client).Dispose();
            }
            finally
            {
                ServiceClientConfig.LostConnectionHandler = null;
            }
        }
    }
}
