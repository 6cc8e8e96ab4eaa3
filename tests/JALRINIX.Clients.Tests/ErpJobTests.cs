using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.StatusService.v1;
using QUAVABEX.WCF.Serialization;
using Unity;
using Xunit;
using JALRINIX.Contracts.ERP.Exceptions;
using GpQueryV8 = JALRINIX.Contracts.ERP.Service.v8.IGeschaeftspartnerServiceQuery;
using RetourenCommandV9 = JALRINIX.Contracts.ERP.Service.v9.IRetourenServiceCommand;

namespace JALRINIX.Clients.Tests
{
    /// <summary>In-test stand-in for the ERP system's supplier service.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class GeschaeftspartnerStandIn : GpQueryV8
    {
        public List<LieferantDtoV1> ReadAllGH() => new List<LieferantDtoV1>
        {
            new LieferantDtoV1 { GpNr = 7, IDF = "1234567", GHKennung = "GH1", Name = "Großhandel Süd" }
        };
    }

    /// <summary>In-test stand-in for the ERP system's returns commands: every return is unknown.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RetourenCommandStandIn : RetourenCommandV9
    {
        public CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId) =>
            throw new FaultException<ElementNotFoundException>(new ElementNotFoundException("Retoure", "Beleg unbekannt"), "Beleg unbekannt");
        public CreateRetoureResultDtoV1 CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId) => throw new System.NotSupportedException();
        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert) => throw new System.NotSupportedException();
    }

    public class ErpJobTests
    {
        private static ServiceHost Host<TContract>(object service, string address)
        {
            var host = new ServiceHost(service);
            var endpoint = host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding(), address);
            endpoint.EndpointBehaviors.Add(new HyperionFormatterEndpointBehavior());
            host.Open();
            return host;
        }

        private static (string uri, IUnityContainer container) Setup(System.Action<IUnityContainer, string> setupContainer)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var uri = "http://localhost:" + port + "/HD.DataService.WCF/ERP/";
            var container = new UnityContainer();
            container.RegisterInstance<IStatusService>(new ErpStatusStandIn { Status = ServiceStatusEnumV1.Connected });
            setupContainer(container, uri);
            return (uri, container);
        }

        [Fact]
        public void V9_returns_client_unwraps_typed_fault_to_the_contract_exception()
        {
            var (uri, container) = Setup((c, u) => JALRINIX.Clients.ERP.Service.v9.DataServiceClients.SetupContainer(c, u, false));
            var host = Host<RetourenCommandV9>(new RetourenCommandStandIn(), uri + "v9/IRetourenServiceCommand");
            try
            {
                var client = container.Resolve<RetourenCommandV9>();
                var ex = Assert.Throws<ElementNotFoundException>(() => client.CreateLieferantenRetoureOhneEntgelt(new RetoureDtoV2(), "erp"));
                Assert.Equal("Retoure", ex.EntityTypeName);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void V8_supplier_client_from_container_reads_suppliers_over_http()
        {
            var (uri, container) = Setup(JALRINIX.Clients.ERP.Service.v8.DataServiceClients.SetupContainer);
            var host = Host<GpQueryV8>(new GeschaeftspartnerStandIn(), uri + "v8/IGeschaeftspartnerServiceQuery");
            try
            {
                var result = container.Resolve<GpQueryV8>().ReadAllGH();

                var gh = Assert.Single(result);
                Assert.Equal(7, gh.GpNr);
                Assert.Equal("Großhandel Süd", gh.Name);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
