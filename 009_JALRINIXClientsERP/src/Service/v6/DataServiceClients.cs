/*
 * Registers the v6 ERP service clients in a Unity container so that resolving any of the seven v6
 * contract interfaces returns a client bound to the given base URI. Each concrete client type is
 * registered with a transient lifetime, its single-string constructor and property injection of
 * StatusHolder. The interface registration that follows maps each contract onto that concrete
 * type.
 */
using Unity;
using Unity.Lifetime;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Contracts.ERP.Service.v6;

namespace JALRINIX.Clients.ERP.Service.v6
{
	public class DataServiceClients
	{
        public static void SetupContainer(IUnityContainer container, string uri)
        {
            // StatusHolder is registered as a singleton only if no IStatusHolder registration
            // exists yet. An existing registration is therefore kept, and all clients share one
            // instance.
            if (!container.IsRegistered<IStatusHolder>())
            {
            	container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
            }
    
    		// InjectionConstructor(uri) selects the constructor that takes a single string, which
    		// turns both handler flags on. Because the lifetime is transient, each resolve gets
    		// its own client and its own channel.
    		container.RegisterType<v6.ApothekenInfoServiceQueryV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IApothekenInfoServiceQuery, v6.ApothekenInfoServiceQueryV6BaseClient>();
    		container.RegisterType<v6.ArtikelServiceQueryV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IArtikelServiceQuery, v6.ArtikelServiceQueryV6BaseClient>();
    		container.RegisterType<v6.GeschaeftspartnerServiceQueryV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IGeschaeftspartnerServiceQuery, v6.GeschaeftspartnerServiceQueryV6BaseClient>();
    		container.RegisterType<v6.RetourenServiceCommandV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IRetourenServiceCommand, v6.RetourenServiceCommandV6BaseClient>();
    		container.RegisterType<v6.RetourenServiceQueryV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IRetourenServiceQuery, v6.RetourenServiceQueryV6BaseClient>();
    		container.RegisterType<v6.WareneingangsServiceCommandV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IWareneingangsServiceCommand, v6.WareneingangsServiceCommandV6BaseClient>();
    		container.RegisterType<v6.WareneingangsServiceQueryV6BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<IWareneingangsServiceQuery, v6.WareneingangsServiceQueryV6BaseClient>();
        }
    }
}
