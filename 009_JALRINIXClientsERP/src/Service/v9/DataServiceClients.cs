/*
 * Registers the v9 ERP service clients in a Unity container, so that resolving any of seven
 * contract interfaces yields a new client aimed at the given base uri. Each client is registered
 * twice: first as a transient concrete type with its constructor argument and property injection,
 * then as the target of its contract interface. All clients receive one singleton status holder.
 * Passing true for withCurrentMapping fails before anything is registered.
 */
using System;
using JALRINIX.Clients.ERP.Helper;
using Unity;
using Unity.Lifetime;
using Unity.Injection;

namespace JALRINIX.Clients.ERP.Service.v9
{
    public class DataServiceClients
    {
        public static void SetupContainer(IUnityContainer container, string uri, bool withCurrentMapping)
        {
            if (withCurrentMapping)
            {
                throw new Exception("Currently not supported");
            }
            else
            {
                // An IStatusHolder already in the container is kept. That way a caller's own
                // registration, or an earlier SetupContainer call, decides which singleton every
                // client receives, and repeated setups do not replace it.
                if (!container.IsRegistered<IStatusHolder>())
                {
                    container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
                }

                // Transient: each resolve builds a new client and therefore a new channel.
                // InjectionConstructor(uri) selects the constructor taking a single string.
                // InjectionProperty fills the property named StatusHolder by resolving its type,
                // IStatusHolder, from the singleton registration above.
                container.RegisterType<ApothekenInfoServiceQueryV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                // Resolving the contract interface builds the concrete client through the
                // registration just above, so it gets the same uri and status holder. The
                // remaining pairs follow the same two-step pattern.
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV9BaseClient>();

                container.RegisterType<ArtikelServiceQueryV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IArtikelServiceQuery, ArtikelServiceQueryV9BaseClient>();

                container.RegisterType<GeschaeftspartnerServiceQueryV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IGeschaeftspartnerServiceQuery, GeschaeftspartnerServiceQueryV9BaseClient>();

                container.RegisterType<RetourenServiceCommandV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IRetourenServiceCommand, RetourenServiceCommandV9BaseClient>();

                container.RegisterType<RetourenServiceQueryV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IRetourenServiceQuery, RetourenServiceQueryV9BaseClient>();

                container.RegisterType<WareneingangsServiceCommandV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IWareneingangsServiceCommand, WareneingangsServiceCommandV9BaseClient>();

                container.RegisterType<WareneingangsServiceQueryV9BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri), new InjectionProperty(nameof(StatusHolder)));
                container.RegisterType<JALRINIX.Contracts.ERP.Service.v9.IWareneingangsServiceQuery, WareneingangsServiceQueryV9BaseClient>();
            }
        }
    }
}
