/*
 * Registers the v2 ERP service clients in a Unity container, so each contract interface resolves
 * to a client that connects to the given base uri and shares one status holder.
 */
namespace JALRINIX.Clients.ERP.Service.v2
{
    using System;
    using JALRINIX.Clients.ERP.Helper;
    using Unity.Injection;
    using Unity.Lifetime;
    using Unity;

    public class DataServiceClients
    {
        public static void SetupContainer(IUnityContainer container, System.String uri)
        {
            // A holder the caller has already registered is kept; otherwise a singleton
            // StatusHolder is registered and shared by every client.
            if (!container.IsRegistered<JALRINIX.Clients.ERP.Helper.IStatusHolder>())
            {
                container.RegisterType<JALRINIX.Clients.ERP.Helper.IStatusHolder, JALRINIX.Clients.ERP.Helper.StatusHolder>(new SingletonLifetimeManager());
            }

            // Transient, so each resolve builds a new client with its own channel through the
            // one-string constructor, then injects StatusHolder.
            container.RegisterType<ApothekenInfoServiceQueryV2BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(new System.Object[] { uri }), new InjectionProperty("StatusHolder"));
            // Mapping the interface to the concrete type makes resolves of the interface use the
            // registration above, including its injections.
            container.RegisterType<JALRINIX.Contracts.ERP.Service.v2.IApothekenInfoServiceQuery, ApothekenInfoServiceQueryV2BaseClient>();

            container.RegisterType<RetourenServiceCommandV2BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(new System.Object[] { uri }), new InjectionProperty("StatusHolder"));
            container.RegisterType<JALRINIX.Contracts.ERP.Service.v2.IRetourenServiceCommand, RetourenServiceCommandV2BaseClient>();

            container.RegisterType<RetourenServiceQueryV2BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(new System.Object[] { uri }), new InjectionProperty("StatusHolder"));
            container.RegisterType<JALRINIX.Contracts.ERP.Service.v2.IRetourenServiceQuery, RetourenServiceQueryV2BaseClient>();

            container.RegisterType<WareneingangsServiceQueryV2BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(new System.Object[] { uri }), new InjectionProperty("StatusHolder"));
            container.RegisterType<JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery, WareneingangsServiceQueryV2BaseClient>();

        }
    }
}
