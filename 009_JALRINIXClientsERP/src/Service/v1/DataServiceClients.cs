/*
 * Registers three v1 query clients in a Unity container, all built against the same base uri and
 * sharing one status checker that each gets through property injection.
 */
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Contracts.ERP.Service.v1;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace JALRINIX.Clients.ERP.Service.v1
{
    public class DataServiceClients
    {
	    public static void SetupContainer(IUnityContainer container, string uri)
	    {
		    // The status holder is registered only once, as a singleton, so repeated setup calls
		    // keep the existing registration and every client gets the same instance.
		    if (!container.IsRegistered<IStatusHolder>())
		    {
			    container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
		    }

		    // Each concrete client is transient, built with its one-string constructor taking uri,
		    // with the StatusHolder property injected; the interface mapping on the next line
		    // resolves through this configured registration.
		    container.RegisterType<ApothekenInfoServiceQueryV1BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
		    container.RegisterType<IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV1BaseClient>();

		    container.RegisterType<RetourenServiceQueryV1BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
		    container.RegisterType<IRetourenServiceQuery, RetourenServiceQueryV1BaseClient>();

		    container.RegisterType<WareneingangsServiceQueryV1BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
		    container.RegisterType<IWareneingangsServiceQuery, WareneingangsServiceQueryV1BaseClient>();
	    }
    }
}
