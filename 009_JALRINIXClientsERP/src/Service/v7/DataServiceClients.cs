/*
 * Registers the v7 query and command clients in a Unity container so that they all use the same
 * base uri and share one IStatusHolder. Each client type is registered as transient, is built
 * through its single-string constructor with that uri, and gets its StatusHolder property filled
 * from the container. The contract interface is then mapped to that client type, so resolving the
 * interface uses the same construction.
 */
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Service.v6;
using JALRINIX.Contracts.ERP.Service.v7;
using Unity;
using Unity.Injection;
using Unity.Lifetime;


namespace JALRINIX.Clients.ERP.Service.v7
{
    public class DataServiceClients
    {
        public static void SetupContainer(IUnityContainer container, string uri)
        {
            // A caller's own IStatusHolder registration is kept. Otherwise StatusHolder is
            // registered as a singleton, so every client resolved from this container shares one
            // instance.
            if (!container.IsRegistered<IStatusHolder>())
            {
                container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
            }

            // Transient, so each resolve creates a new client. The InjectionProperty without a
            // value has Unity resolve the property's type, which here is the shared IStatusHolder.
            container.RegisterType<ApothekenInfoServiceQueryV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(ApothekenInfoServiceQueryV7BaseClient.StatusHolder)));
            // Maps the contract interface to the client type registered just above, so resolving
            // IApothekenInfoServiceQuery also receives the uri and the StatusHolder.
            container.RegisterType<IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV7BaseClient>();

            container.RegisterType<ArtikelServiceQueryV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(ArtikelServiceQueryV7BaseClient.StatusHolder)));
            container.RegisterType<IArtikelServiceQuery, ArtikelServiceQueryV7BaseClient>();

            container.RegisterType<GeschaeftspartnerServiceQueryV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(GeschaeftspartnerServiceQueryV7BaseClient.StatusHolder)));
            container.RegisterType<IGeschaeftspartnerServiceQuery, GeschaeftspartnerServiceQueryV7BaseClient>();

            // Command clients follow the same pattern as query clients: transient, same uri,
            // shared status holder.
            container.RegisterType<RetourenServiceCommandV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(RetourenServiceCommandV7BaseClient.StatusHolder)));
            container.RegisterType<IRetourenServiceCommand, RetourenServiceCommandV7BaseClient>();

            container.RegisterType<RetourenServiceQueryV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(RetourenServiceQueryV7BaseClient.StatusHolder)));
            container.RegisterType<IRetourenServiceQuery, RetourenServiceQueryV7BaseClient>();

            container.RegisterType<WareneingangsServiceCommandV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(WareneingangsServiceCommandV7BaseClient.StatusHolder)));
            container.RegisterType<IWareneingangsServiceCommand, WareneingangsServiceCommandV7BaseClient>();

            container.RegisterType<WareneingangsServiceQueryV7BaseClient>(new TransientLifetimeManager(),
                new InjectionConstructor(uri), new InjectionProperty(nameof(WareneingangsServiceQueryV7BaseClient.StatusHolder)));
            // This last mapping completes seven interface-to-client pairs, all bound to the one
            // uri passed in.
            container.RegisterType<IWareneingangsServiceQuery, WareneingangsServiceQueryV7BaseClient>();



        }
    }
}
