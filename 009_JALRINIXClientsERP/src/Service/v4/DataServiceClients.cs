/*
 * Registers the remote ERP service clients in a Unity container so callers can resolve them by
 * contract interface. Each concrete client is registered as transient and built with the given
 * base uri. Each client also gets an IStatusHolder set through its StatusHolder property, and that
 * one holder is shared by every client resolved from this container.
 */
using Unity;
using Unity.Lifetime;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Service.v4;
using JALRINIX.Contracts.ERP.Service.v4;

namespace JALRINIX.Clients.ERP.Service.v4
{
    public class DataServiceClients
    {

        public static void SetupContainer(IUnityContainer container, string uri)
        {
            // An IStatusHolder the caller registered earlier is kept. Only when none exists is
            // StatusHolder added as a singleton, so every client checks the same holder.
            if(!container.IsRegistered<IStatusHolder>())
            {
                container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
            }
            // InjectionConstructor(uri) selects the constructor that takes one string, so the
            // client uses both handlers and its fixed relative address. TransientLifetimeManager
            // gives every Resolve its own client and its own channel.
            container.RegisterType<ApothekenInfoServiceQueryV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           // Maps the contract onto the concrete registration above, so resolving the interface
           // also receives the uri and the status holder.
           container.RegisterType<IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV4BaseClient>();
            container.RegisterType<ArtikelServiceQueryV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           container.RegisterType<IArtikelServiceQuery, ArtikelServiceQueryV4BaseClient>();
            container.RegisterType<GeschaeftspartnerServiceQueryV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           container.RegisterType<IGeschaeftspartnerServiceQuery, GeschaeftspartnerServiceQueryV4BaseClient>();
            container.RegisterType<RetourenServiceCommandV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           container.RegisterType<IRetourenServiceCommand, RetourenServiceCommandV4BaseClient>();
            container.RegisterType<RetourenServiceQueryV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           container.RegisterType<IRetourenServiceQuery, RetourenServiceQueryV4BaseClient>();
            container.RegisterType<WareneingangsServiceQueryV4BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
           container.RegisterType<IWareneingangsServiceQuery, WareneingangsServiceQueryV4BaseClient>();
        }
    }
}
