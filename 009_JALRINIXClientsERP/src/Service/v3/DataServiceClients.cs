/*
 * Registers the v3 ERP service clients with a Unity container. A shared IStatusHolder is
 * registered as a singleton unless one already exists. Each concrete client is built transiently
 * through its single-string constructor with the given uri and gets the StatusHolder property
 * injected. Each service interface is then mapped to its client.
 */
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Service.v3;
using JALRINIX.Contracts.ERP.Service.v3;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public class DataServiceClients
    {
        public static void SetupContainer(IUnityContainer container, string uri)
        {
            // An existing IStatusHolder registration is kept, so a caller can register its own
            // before calling this.
            if (!container.IsRegistered<IStatusHolder>())
            {
                container.RegisterType<IStatusHolder, StatusHolder>(new Unity.Lifetime.SingletonLifetimeManager());
            }

            // ApothekenInfo
            container.RegisterType<ApothekenInfoServiceQueryV3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
            // The mapping resolves through the concrete registration above, so uri and
            // StatusHolder injection apply. Every resolve yields a new client with its own
            // channel.
            container.RegisterType<IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV3BaseClient>();

            // Retouren
            container.RegisterType<RetourenServiceCommandV3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
            container.RegisterType<IRetourenServiceCommand, RetourenServiceCommandV3BaseClient>();
            container.RegisterType<RetourenServiceQueryV3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
            container.RegisterType<IRetourenServiceQuery, RetourenServiceQueryV3BaseClient>();

            // Wareneingaenge
            container.RegisterType<WareneingangsServiceQueryV3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
            container.RegisterType<IWareneingangsServiceQuery, WareneingangsServiceQueryV3BaseClient>();
        }
    }
}
