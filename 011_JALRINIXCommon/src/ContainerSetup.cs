/*
 * Registers the common application services, the DAO layer and a Polly policy set for ArtikelDtoV1
 * in a Unity container. ConfigureServices maps each class of the Services.Impl namespace to the
 * interface in the Services namespace whose name is "I" plus the class name, and most of them get
 * logging interception. It resolves an ILogger from the container, so logging has to be registered
 * beforehand. ConfigureMsSQL and ConfigureMemorySource each run ConfigureDAOsCommon first and then
 * bind the DAOs of one namespace, so a container is meant to get one of the two. ExportedTypes
 * keeps type scanning working when some types of an assembly fail to load.
 */
using ElroZo;
using QUAVABEX.Collections;
using QUAVABEX.LoggingMS;
using QUAVABEX.Unity;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.DAO.MsSQL;
using JALRINIX.Common.Module.DB;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP.Data;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly.Caching;
using Polly.Caching.Memory;
using Polly.CircuitBreaker;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using Polly;
using Sentry;
using Sentry.Extensibility;
using Sentry.Extensions.Logging;
using Unity;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
using Unity.Lifetime;
using Unity.Registration;
using Unity.Injection;
using Unity.RegistrationByConvention;



namespace JALRINIX.Common
{
    public static class ContainerSetup
    {
        public static void ConfigureServices(IUnityContainer container)
        {
            // The assembly containing IAlphascheinService supplies both the interfaces and the
            // implementations that are matched below.
            List<Type> commonServiceTypes = ExportedTypes(Assembly.GetAssembly(typeof(IAlphascheinService))).ToList();

            // Only classes listed here are kept once per container; every other service gets a new
            // instance on each resolve.
            var containerControlledLifetime = new List<Type>
            {
                typeof(LoginService),
            };

            var notToUseImplementation = new HashSet<Type>
            {
                typeof(EinstellungenCacheService), 
                typeof(EinstellungenCacheAwareService),
                typeof(FibuExportService),
            };

            // Returns the matching interface for an implementation, for example LoginService
            // yields ILoginService; an empty result means the class has no interface and is not
            // registered.
            Func<Type, IEnumerable<Type>> getInterfaces = t => commonServiceTypes.Where(st => st.Namespace == "JALRINIX.Common.Services" && st.Name == "I" + t.Name);

            // Classes in notToUseImplementation are taken out here even though they have a
            // matching interface; IFibuExportService is bound separately below.
            var types = commonServiceTypes.Where(t => t.Namespace == "JALRINIX.Common.Services.Impl" && getInterfaces(t).Any()).Remove(t => notToUseImplementation.Contains(t), out int _);

            Func<Type, LifetimeManager> lifetimeGiver = t =>
            {
                if (containerControlledLifetime.Contains(t))
                    return new ContainerControlledLifetimeManager();
                else 
                    return new TransientLifetimeManager();
            };

            // A null name makes these the default registrations, and GetInjectionMembers decides
            // per class whether its calls are intercepted.
            container.RegisterTypes(types, getInterfaces, null, lifetimeGiver, GetInjectionMembers, false);

            // Takes the place of the excluded FibuExportService so that IFibuExportService still
            // resolves.
            container.RegisterType<IFibuExportService, FibuExportServiceMock>();

            var logger = container.Resolve<ILogger<PolicyConfig<ArtikelDtoV1>>>();

            // Opens after five consecutive failures of any exception type and rejects calls for
            // five minutes, then lets a trial call through in the half-open state.
            CircuitBreakerPolicy<ArtikelDtoV1> circuitPolicy = Policy<ArtikelDtoV1>.Handle<Exception>().CircuitBreaker(5, TimeSpan.FromMinutes(5),
                (result, time) => logger.LogWarning($"CircuitBreaker ist für {time} offen."),
                () => logger.LogWarning($"CircuitBreaker ist geschlossen."),
                () => logger.LogWarning($"CircuitBreaker ist halb offen."));

            // FaultException derives from CommunicationException, so service faults are not
            // retried, only transport failures and timeouts; Retry without a count retries once.
            RetryPolicy<ArtikelDtoV1> retryPolicy = Policy<ArtikelDtoV1>.Handle<CommunicationException>(ex => !(ex is FaultException)).Or<TimeoutException>().Retry(
                (result, count) => logger.LogWarning($"Anfrage wird zum {count} wiederholt da die vorhergehende mit einer Exception geendet hat."));

            // Results are kept in a private in-memory cache for one hour; errors while reading or
            // writing the cache are reported through the last delegate.
            CachePolicy<ArtikelDtoV1> cachePolicy = Policy.Cache(((ISyncCacheProvider)new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))).For<ArtikelDtoV1>(), TimeSpan.FromHours(1),
                (context, str, ex) => logger.LogError(ex, $"Fehler beim Zugriff auf den Cache."));

            // One PolicyConfig instance is shared by every consumer that resolves it.
            container.RegisterInstance(new PolicyConfig<ArtikelDtoV1>(logger, retryPolicy, circuitPolicy, cachePolicy));
        }

        public static void ConfigureMsSQL(IUnityContainer container, ILoggerFactory loggerFactory)
        {
            // Obleza DB types and the connection factory are registered first, the same for both
            // data sources.
            ConfigureDAOsCommon(container, loggerFactory);
            // daoTypes holds the types of both DAO namespaces; the namespace arguments below pick
            // the MsSQL implementations.
            IEnumerable<Type> daoTypes = ExportedTypes(Assembly.GetAssembly(typeof(IAlphascheinDao)));

            container.RegisterGeneric(daoTypes, typeof(IDataAccess<>), "JALRINIX.Common.Model.Poco", "JALRINIX.Common.Model.DAO.MsSQL", "Poco", "Dao");
            container.VerboseRegisterType(daoTypes, "JALRINIX.Common.Model.DAO.MsSQL", "Dao", "", injectionConstructor: null);

           
        }

        public static void ConfigureMemorySource(IUnityContainer container, ILoggerFactory loggerFactory, IMemorySource memorySource)
        {
            ConfigureDAOsCommon(container, loggerFactory);
            IEnumerable<Type> daoTypes = ExportedTypes(Assembly.GetAssembly(typeof(IAlphascheinDao)));
            // The settings DAO comes from the MsSQL namespace even when the other DAOs are served
            // from memory.
            container.RegisterType<IDataAccess<EinstellungenPoco>, JALRINIX.Common.Model.DAO.MsSQL.EinstellungenDao>();
            // The generic RegisterInstance infers IMemorySource from the parameter type, so the
            // instance is resolvable by that interface.
            container.RegisterInstance(memorySource);
            container.RegisterGeneric(daoTypes, typeof(IDataAccess<>), "JALRINIX.Common.Model.Poco", "JALRINIX.Common.Model.DAO.Memory", "Poco", "Dao");
            container.VerboseRegisterType(daoTypes, "JALRINIX.Common.Model.DAO.Memory", "Dao", "", injectionConstructor: null);
        }
        /// <summary>
        /// Registers Obleza.DB classes as singletons mapped to their matching interface, except
        /// the two connection factory types, which are replaced by the instance registered below.
        /// </summary>
        private static void ConfigureDAOsCommon(IUnityContainer container, ILoggerFactory loggerFactory)
        {
            var excludedTypes = new[]
            {
               typeof(OleDbConnectionFactoryProxy),
               typeof(OleDbConnectionLambdaFactory)
            };

            // Each class in the Obleza.DB namespace is mapped to the interface named "I" plus its
            // class name and kept as one instance per container.
            container.RegisterTypes(
                AllClasses.FromAssemblies(
                        typeof(TransactionManager).Assembly
                    )
                    .Where(c => c.Namespace == "Obleza.DB")
                    .Where(c => !excludedTypes.Contains(c)),
                WithMappings.FromMatchingInterface,
                getLifetimeManager: WithLifetime.ContainerControlled
            );


            // The factory gets its own logger from the given logger factory and takes the place of
            // the two excluded factory classes.
            var connFactory = new OblezaDigitalOleDbConnFactory(loggerFactory.CreateLogger<OblezaDigitalOleDbConnFactory>());

            container.RegisterInstance<IOleDbConnectionFactory>(connFactory);
            container.RegisterInstance(typeof(OblezaDataSource), OblezaDataSource.OblezaDigital);
        }


        /// <summary>
        /// The public types of the assembly. Types that cannot be loaded on this runtime (the WPF
        /// types of DocumentAttached where no WPF is installed) are left out instead of failing the
        /// whole registration.
        /// </summary>
        private static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.ExportedTypes;
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as null entries in e.Types; IsVisible restricts
                // the rest to publicly visible types, as ExportedTypes would.
                return e.Types.Where(t => t != null && t.IsVisible);
            }
        }

        internal static IEnumerable<InjectionMember> GetInjectionMembers(Type t)
        {
            // Currency and date services are registered without injection members, so their calls
            // are neither intercepted nor logged.
            if (typeof(ICurrencyService).IsAssignableFrom(t))
            {
                return new InjectionMember[] {};
            }
            else if (typeof(IDateService).IsAssignableFrom(t))
            {
                return new InjectionMember[] { };
            }
            else
                return new InjectionMember[] {
                    new Interceptor<InterfaceInterceptor>(),
                    new InterceptionBehavior<LoggingInterfaceCallInterceptionBehavior>()
                };
        }
    }
}
