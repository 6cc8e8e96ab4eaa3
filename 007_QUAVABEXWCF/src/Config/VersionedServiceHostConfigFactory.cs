/*
 * Describes one service implementation that is valid over an inclusive range of interface
 * versions, and expands such descriptions into ServiceHostConfig entries. For each requested
 * version, CreateServiceHostConfigs picks every factory whose range holds it and finds the
 * implementation's interfaces whose namespace ends in "v" plus the version. It then creates one
 * config per interface, optionally with a forwarder type from the caller. DoVersionsOverlap lets a
 * caller check beforehand whether any two ranges share a version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using Microsoft.Extensions.Logging;
using Unity.Injection;

namespace QUAVABEX.WCF.Config
{
    public class VersionedServiceHostConfigFactory
    {
        private int minVersionIncl;
        private int maxVersionIncl;
        private System.Type implType;
        private string baseAddress;
        private InjectionConstructor customizedConstruction;
        private DataServiceHostModeEnum hostMode;
        private IDataServiceMode[] enabledIn;
        private readonly IServiceBehavior[] _overrideServiceBehaviors;

        internal VersionedServiceHostConfigFactory(int minVersionIncl, int maxVersionIncl, Type implType, string baseAddress, InjectionConstructor customizedConstruction, DataServiceHostModeEnum hostMode, IDataServiceMode[] enabledIn)
            : this(minVersionIncl, maxVersionIncl, implType, baseAddress, customizedConstruction, hostMode, enabledIn, null)
        {
        }

        internal VersionedServiceHostConfigFactory(int minVersionIncl, int maxVersionIncl, Type implType, string baseAddress, InjectionConstructor customizedConstruction, DataServiceHostModeEnum hostMode, IDataServiceMode[] enabledIn, IServiceBehavior[] overrideServiceBehaviors)
        {
            // Equal bounds are allowed and give a range of exactly one version. implType and
            // enabledIn must not be null, while the other reference arguments may be.
            if (minVersionIncl > maxVersionIncl)
                throw new ArgumentException($"{nameof(minVersionIncl)} darf nicht größer als {nameof(maxVersionIncl)} sein.");

            this.minVersionIncl = minVersionIncl;
            this.maxVersionIncl = maxVersionIncl;
            this.implType = implType ?? throw new ArgumentNullException(nameof(implType));
            this.baseAddress = baseAddress;
            this.customizedConstruction = customizedConstruction;
            this.hostMode = hostMode;
            this._overrideServiceBehaviors = overrideServiceBehaviors;
            this.enabledIn = enabledIn ?? throw new ArgumentNullException(nameof(enabledIn));
        }

        /// <summary>
        /// Fluent setter: marks every config later created from this factory to start only on the
        /// server, and returns the same factory for chaining.
        /// </summary>
        public VersionedServiceHostConfigFactory StartOnlyOnServer()
        {
            OnlyOnServer = true;
            return this;
        }

        private bool OnlyOnServer;

        /// <summary>
        /// Sorts by lower bound and compares neighbours only. For example, ranges 1–3 and 3–5
        /// overlap because 3 &gt;= 3, while 1–2 and 3–5 do not. Checking neighbours is enough,
        /// because after sorting any overlapping pair implies an overlapping adjacent pair. An
        /// empty or single-element input gives false.
        /// </summary>
        public static bool DoVersionsOverlap(IEnumerable<VersionedServiceHostConfigFactory> versionedServiceFactories)
        {
            var orderedFactories = versionedServiceFactories.OrderBy(x => x.minVersionIncl).ToList();

            return orderedFactories
                .Zip(orderedFactories.Skip(1), (earlierVersion, laterVersion) => earlierVersion.maxVersionIncl >= laterVersion.minVersionIncl)
                .Any(x => x);
        }

        public static IEnumerable<ServiceHostConfig> CreateServiceHostConfigs(
            IEnumerable<int> versions,
            IEnumerable<VersionedServiceHostConfigFactory> versionedServiceFactories,
            ILogger logger)
        {
            return CreateServiceHostConfigs(versions, versionedServiceFactories, logger, null);
        }

        public static IEnumerable<ServiceHostConfig> CreateServiceHostConfigs(
            IEnumerable<int> versions,
            IEnumerable<VersionedServiceHostConfigFactory> versionedServiceFactories,
            ILogger logger,
            Func<Type, Type, Type> getForwarderForIfaceAndImpl
    )
        {
            var result = new List<ServiceHostConfig>();
            foreach (var version in versions)
            {
                // Example: version 2 gives "v2", which matches interfaces declared in a namespace
                // such as Contracts.v2.
                var namespaceVersionPostfix = "v" + version;

                var targetHeadNamespacedServices =
                    versionedServiceFactories.Any(x => x.minVersionIncl <= version && version <= x.maxVersionIncl);
                // Every requested version must be covered by at least one factory; a single
                // uncovered version aborts the whole call before any result is returned.
                if (!targetHeadNamespacedServices)
                {
                    throw new Exception($"Für die Version {version} konnte keine passende Factory gefunden werden.");
                }

                // When ranges overlap, more than one factory contributes configs for the same
                // version. Duplicate entries in versions likewise produce duplicate configs.
                foreach (var instanceData in versionedServiceFactories.Where(x => x.minVersionIncl <= version && version <= x.maxVersionIncl))
                {
                    var namespacedInterfacesOfThisImpl = instanceData.implType.GetInterfaces()
                        .Where(iface => iface.Namespace.EndsWith(namespaceVersionPostfix));

                    var interfacesExist = namespacedInterfacesOfThisImpl.Any();
                    // A covering factory without a matching interface adds no config; it only
                    // produces a warning, and only when a logger was given.
                    if (!interfacesExist)
                        if (logger != null)
                        {
                            logger.LogWarning($"Für die Implementierung {instanceData.implType.Name} konnte kein Interface der Version {version} gefunden werden.");
                        }

                    foreach (var iface in namespacedInterfacesOfThisImpl)
                    {
                        // Without a delegate the forwarder stays null, and the config carries only
                        // the implementation type.
                        var forwarder = getForwarderForIfaceAndImpl != null ? getForwarderForIfaceAndImpl(iface, instanceData.implType) : null;

                        var config = ServiceHostConfig.CreateVersionedFrom(iface, instanceData.implType, forwarder, instanceData.baseAddress, instanceData.customizedConstruction, instanceData.hostMode, instanceData._overrideServiceBehaviors, instanceData.enabledIn);
                        if (instanceData.OnlyOnServer)
                        {
                            // Carries the flag set by StartOnlyOnServer over to each config built
                            // from this factory.
                            config.StartOnlyOnServer();
                        }
                        result.Add(config);
                    }
                }
            }

            return result;
        }
    }
}
