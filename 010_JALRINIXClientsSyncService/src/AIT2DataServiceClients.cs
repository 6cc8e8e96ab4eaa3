/*
 * Registers five service contracts in a Unity container against base client classes, each built
 * from an ILogger resolved by the container and the given uri. It then registers five client
 * wrappers, each built around the contract of the same kind resolved under the same registration
 * name. All registrations are transient, so every resolve creates new instances.
 */
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.Contracts.SyncService.StatusService;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace JALRINIX.Clients.SyncService
{
    public class AIT2DataServiceClients 
    {
        /// <summary>
        /// A non-null registrationName lets several endpoints live side by side in one container,
        /// while null uses the default registration. For example, with uri "a" and name "x",
        /// resolving IStatusService by "x" builds StatusServiceBaseClient(logger, "a"). The ILogger
        /// itself is always resolved unnamed.
        /// </summary>
        public static void SetupContainer(IUnityContainer container, string uri, string registrationName = null)
        {
            container.RegisterType<JALRINIX.Contracts.SyncService.StatusService.IStatusService, StatusServiceBaseClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ILogger>(), uri));
            container.RegisterType<JALRINIX.Contracts.SyncService.Service.IAdminService, AdminServiceBaseClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ILogger>(), uri));
            container.RegisterType<JALRINIX.Contracts.SyncService.Service.IArtikelService, ArtikelServiceBaseClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ILogger>(), uri));
            container.RegisterType<JALRINIX.Contracts.SyncService.Service.ISideInfoService, SideInfoServiceBaseClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ILogger>(), uri));
            container.RegisterType<JALRINIX.Contracts.SyncService.Service.ISyncService, SyncServiceBaseClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ILogger>(), uri));
            // Runs last, after the five contract registrations, so that every wrapper refers to a
            // base client registered under the same name and uri.
            AsyncSetupContainer(container, registrationName);
        }

        /// <summary>
        /// Registers only the wrappers. Resolving one of them also resolves the matching contract
        /// under registrationName, so that contract must be registered under that name, by
        /// SetupContainer or otherwise.
        /// </summary>
        public static void AsyncSetupContainer(IUnityContainer container, string registrationName = null)
        {
            // Because the lifetime is transient, each resolved wrapper gets its own freshly
            // resolved base client rather than a shared one.
            container.RegisterType<IStatusServiceClient, StatusServiceClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<JALRINIX.Contracts.SyncService.StatusService.IStatusService>(registrationName)));
            container.RegisterType<IAdminServiceClient, AdminServiceClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<JALRINIX.Contracts.SyncService.Service.IAdminService>(registrationName)));
            container.RegisterType<IArtikelServiceClient, ArtikelServiceClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<JALRINIX.Contracts.SyncService.Service.IArtikelService>(registrationName)));
            container.RegisterType<ISideInfoServiceClient, SideInfoServiceClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<JALRINIX.Contracts.SyncService.Service.ISideInfoService>(registrationName)));
            container.RegisterType<ISyncServiceClient, SyncServiceClient>(registrationName, new TransientLifetimeManager(), new InjectionConstructor(new ResolvedParameter<JALRINIX.Contracts.SyncService.Service.ISyncService>(registrationName)));
        }
    }
}
