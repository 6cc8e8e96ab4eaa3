/*
 * Registers the v5 service clients in a Unity container so callers can resolve them by their
 * contract interfaces. One IStatusHolder is registered as a container-wide singleton unless some
 * registration for it already exists. Each client is registered as transient, built through its
 * single-string constructor with the given base uri, and then gets the StatusHolder property set.
 * Each interface is then mapped to its concrete client, so every resolve yields a new client that
 * shares the one status holder. Call this before resolving any of these interfaces.
 */
using JALRINIX.Clients.ERP.Service;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Service.v5;
using JALRINIX.Contracts.ERP.Service.v5;

// ReSharper disable PartialTypeWithSinglePart 
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantUsingDirective

namespace JALRINIX.Clients.ERP.Service.v5
{
    public class DataServiceClients
    {
        public static void SetupContainer (IUnityContainer container, string uri)
        {
            // Keeps any IStatusHolder registered earlier, such as one from an earlier call with
            // another uri, so the shared instance is not replaced.
            if (!container.IsRegistered<IStatusHolder>())
            {
                container
                    .RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
            }
            // InjectionConstructor(uri) selects the constructor that takes one string, and the
            // property step then sets the shared holder on each new instance. The second
            // registration points the interface at this configured concrete registration.
            container
                .RegisterType<ApothekenInfoServiceQueryV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV5BaseClient>();
            container
                .RegisterType<ArtikelServiceQueryV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IArtikelServiceQuery, ArtikelServiceQueryV5BaseClient>();
            container
                .RegisterType<GeschaeftspartnerServiceQueryV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IGeschaeftspartnerServiceQuery, GeschaeftspartnerServiceQueryV5BaseClient>();
            container
                .RegisterType<RetourenServiceCommandV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IRetourenServiceCommand, RetourenServiceCommandV5BaseClient>();
            container
                .RegisterType<RetourenServiceQueryV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IRetourenServiceQuery, RetourenServiceQueryV5BaseClient>();
            container
                .RegisterType<WareneingangsServiceCommandV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IWareneingangsServiceCommand, WareneingangsServiceCommandV5BaseClient>();
            // Same pattern as above. A new client must be added here as both its concrete
            // registration and its interface mapping.
            container
                .RegisterType<WareneingangsServiceQueryV5BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"))
                .RegisterType<IWareneingangsServiceQuery, WareneingangsServiceQueryV5BaseClient>();
        }
    }
}
