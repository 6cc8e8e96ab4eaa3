using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Description;
using Unity.Injection;

namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Beschreibt einen zu startenden ServiceHost: Contract, Implementierung (bzw. Forwarder), Adresse,
    /// Protokolle und die Modi, in denen er gestartet wird.
    /// </summary>
    public class ServiceHostConfig
    {
        /// <param name="contract">Interface des Dienstes</param>
        /// <param name="impl">Implementierung des Dienstes</param>
        /// <param name="forwarder">Implementierung, die beim Weiterleiten verwendet wird (kann null sein)</param>
        /// <param name="address">Adresse relativ zur Basis-URI, z.B. "IStatusService" oder "v8/IArtikelServiceQuery"</param>
        /// <param name="customizedConstruction">Abweichende Konstruktion der Implementierung im Container (kann null sein)</param>
        /// <param name="hostMode">Protokolle, über die der Dienst angeboten wird</param>
        /// <param name="overrideServiceBehaviors">Ersetzt die ServiceBehaviors der Factory (kann null sein)</param>
        /// <param name="enabledIn">Modi, in denen der Dienst gestartet wird</param>
        public ServiceHostConfig(Type contract, Type impl, Type forwarder, string address,
            InjectionConstructor customizedConstruction, IEnumerable<DataServiceHostModeEnum> hostMode,
            IServiceBehavior[] overrideServiceBehaviors, params IDataServiceMode[] enabledIn)
        {
            Contract = contract ?? throw new ArgumentNullException(nameof(contract));
            Impl = impl ?? throw new ArgumentNullException(nameof(impl));
            Forwarder = forwarder;
            Address = address ?? throw new ArgumentNullException(nameof(address));
            CustomizedConstruction = customizedConstruction;
            HostMode = new ReadOnlyCollection<DataServiceHostModeEnum>((hostMode ?? throw new ArgumentNullException(nameof(hostMode))).Distinct().ToList());
            OverrideServiceBehaviors = overrideServiceBehaviors;
            EnabledIn = new ReadOnlyCollection<IDataServiceMode>((enabledIn ?? throw new ArgumentNullException(nameof(enabledIn))).Distinct().ToList());
        }

        public Type Contract { get; }

        public Type Impl { get; }

        public Type Forwarder { get; }

        public string Address { get; }

        public InjectionConstructor CustomizedConstruction { get; }

        public ReadOnlyCollection<DataServiceHostModeEnum> HostMode { get; }

        public IServiceBehavior[] OverrideServiceBehaviors { get; }

        public ReadOnlyCollection<IDataServiceMode> EnabledIn { get; }

        /// <summary>
        /// Der Dienst wird nur auf dem Server gestartet.
        /// </summary>
        public bool OnlyOnServer { get; private set; }

        public ServiceHostConfig StartOnlyOnServer()
        {
            OnlyOnServer = true;
            return this;
        }

        /// <summary>
        /// Erstellt die Config für ein versioniertes Interface: dessen Namespace endet auf die Version
        /// (z.B. "...v8"), die Adresse wird zu baseAddress + "v8/" + Interfacename.
        /// </summary>
        public static ServiceHostConfig CreateVersionedFrom(Type iface, Type implType, Type forwarder, string baseAddress,
            InjectionConstructor customizedConstruction, DataServiceHostModeEnum hostMode,
            IServiceBehavior[] overrideServiceBehaviors, IDataServiceMode[] enabledIn)
        {
            var ns = iface.Namespace ?? "";
            var version = ns.Substring(ns.LastIndexOf('.') + 1);
            return new ServiceHostConfig(iface, implType, forwarder, (baseAddress ?? "") + version + "/" + iface.Name,
                customizedConstruction, new[] { hostMode }, overrideServiceBehaviors, enabledIn);
        }
    }
}
