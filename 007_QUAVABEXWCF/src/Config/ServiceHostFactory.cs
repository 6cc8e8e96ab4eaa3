using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using QUAVABEX.LoggingMS;
using QUAVABEX.WCF.Serialization;
using Microsoft.Extensions.Logging;
using Polly;
using Unity;
using Unity.Wcf;

namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Factory zum erstellen von ServiceHost, welche bereits Unity in sich integriert haben
    /// </summary>
    public class ServiceHostFactory
    {
        private readonly Policy _createWcfHostPolicy;
        private readonly IUnityContainer _container;
        private readonly string _uriTcp;
        private readonly string _uriHttp;
        private readonly string _uriPipe;
        private readonly IServiceBehavior[] _serviceBehaviors;
        private readonly ILogger _logger;

        /// <summary>
        /// Factory zum erstellen von ServiceHost, welche bereits Unity in sich integriert haben
        /// </summary>
        /// <param name="container">Unity-Container, welcher verwendet werden soll.</param>
        /// <param name="uriTcp">Basis-URI für TCP-Dienste</param>
        /// <param name="uriHttp">Basis-URI für HTTP-Dienste</param>
        /// <param name="uriPipe">Basis-URI für PIPE-Dienste</param>
        public ServiceHostFactory(IUnityContainer container, string uriTcp, string uriHttp, string uriPipe, params IServiceBehavior[] serviceBehaviors) : this(null, container, uriTcp, uriHttp, uriPipe, serviceBehaviors) { }
        /// <summary>
        /// Factory zum erstellen von ServiceHost, welche bereits Unity in sich integriert haben
        /// </summary>
        /// <param name="createWcfHostPolicy">Policy, welche mit der Erstellung der WCF-ServiceHosts gewrappt wird.</param>
        /// <param name="container">Unity-Container, welcher verwendet werden soll.</param>
        /// <param name="uriTcp">Basis-URI für TCP-Dienste</param>
        /// <param name="uriHttp">Basis-URI für HTTP-Dienste</param>
        /// <param name="uriPipe">Basis-URI für PIPE-Dienste</param>
        public ServiceHostFactory(Policy createWcfHostPolicy, IUnityContainer container,
            string uriTcp, string uriHttp, string uriPipe, params IServiceBehavior[] serviceBehaviors)
            : this(new DoNothingLogger(), createWcfHostPolicy, container, uriTcp, uriHttp, uriPipe, serviceBehaviors)
        { }
        /// <summary>
        /// Factory zum erstellen von ServiceHost, welche bereits Unity in sich integriert haben
        /// </summary>
        /// <param name="logger">Logger, welcher verwendet werden soll.</param>
        /// <param name="createWcfHostPolicy">Policy, welche mit der Erstellung der WCF-ServiceHosts gewrappt wird.</param>
        /// <param name="container">Unity-Container, welcher verwendet werden soll.</param>
        /// <param name="uriTcp">Basis-URI für TCP-Dienste</param>
        /// <param name="uriHttp">Basis-URI für HTTP-Dienste</param>
        /// <param name="uriPipe">Basis-URI für PIPE-Dienste</param>
        public ServiceHostFactory(ILogger logger, Policy createWcfHostPolicy, IUnityContainer container, 
            string uriTcp, string uriHttp, string uriPipe, params IServiceBehavior[] serviceBehaviors)
        {
            // A null policy becomes a no-op, so Execute only runs the delegate once.
            _createWcfHostPolicy = createWcfHostPolicy ?? Policy.NoOp();
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _uriTcp = uriTcp ?? throw new ArgumentNullException(nameof(uriTcp));
            _uriHttp = uriHttp ?? throw new ArgumentNullException(nameof(uriHttp));
            _uriPipe = uriPipe ?? throw new ArgumentNullException(nameof(uriPipe));
            // Null behaviors mean none. A null logger throws, although the overload without a
            // logger passes a DoNothingLogger.
            _serviceBehaviors = serviceBehaviors ?? Array.Empty<IServiceBehavior>();
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Erstellt einen ServiceHost, welcher den übergebenen Contract-Typ verwendet und mit dem Service-Typ arbeitet.
        ///
        /// Der Service muss den Contract implementieren!
        /// Beispielsweise kann der Service "UnitService" den Contract "IUnitService implementieren.
        ///
        /// Aufrufdelegat ist Polly's #Policy.Execute(), welches mit einem #Policy.NoOp() initialisiert ist.
        /// </summary>
        /// <typeparam name="Service">Typ des Services.</typeparam>
        /// <typeparam name="Contract">Typ des Contracts.</typeparam>
        /// <param name="serviceAddress">Der zusätzliche Pfad des Services.</param>
        /// <param name="hostMode">Protokoll, welches verwendet wird.</param>
        /// <param name="cancellationToken">CancellationToken, welcher das vorzeitige Ende des Vorgangs erlaubt.</param>
        /// <param name="overrideServiceBehaviors">Ersetzt alle vorher mitgegebenen ServiceBehaviors.
        /// Erfolgt keine Angabe werden alle IServiceBehaviors verwendet, welche dem Konstruktur mitgegeben wurden.</param>
        public ServiceHost StartUnityServiceHost<Service, Contract>(string serviceAddress, DataServiceHostModeEnum hostMode, CancellationToken? cancellationToken = null, IServiceBehavior[] overrideServiceBehaviors = null)
            where Service : Contract
        {
            // The generic constraint is checked at compile time. The runtime check additionally
            // requires Contract to be an interface.
            return StartUnityServiceHost(typeof(Service), typeof(Contract), serviceAddress, hostMode, cancellationToken, overrideServiceBehaviors);
        }

        public ICollection<ServiceHost> StartUnityServiceHost(bool forwarding, params ServiceHostConfig[] configs)
        {
            return StartUnityServiceHost(forwarding, null, configs);
        }

        public ICollection<ServiceHost> StartUnityServiceHost(bool forwarding, CancellationToken? cancellationToken, params ServiceHostConfig[] configs)
        {
            // AddFirst puts the hosts in reverse start order. Configs A(TCP, HTTP) and B(PIPE)
            // yield B-PIPE, A-HTTP, A-TCP.
            var result = new LinkedList<ServiceHost>();

            foreach (var config in configs)
            {
                // One host is started per host mode listed in the config.
                foreach (var dataServiceHostModeEnum in config.HostMode)
                {
                    result.AddFirst(StartUnityServiceHost(forwarding, config, dataServiceHostModeEnum, cancellationToken));
                }
            }

            return result;
        }

        public ServiceHost StartUnityServiceHost(bool forwarding, ServiceHostConfig config, DataServiceHostModeEnum hostMode, CancellationToken? cancellationToken = null)
        {
            // Forwarding hosts the config's forwarder type in place of the implementation.
            return StartUnityServiceHost(
                forwarding ? config.Forwarder : config.Impl, 
                config.Contract, 
                config.Address, 
                hostMode, 
                cancellationToken, 
                config.OverrideServiceBehaviors);
        }

        /// <summary>
        /// Erstellt einen ServiceHost, welcher den übergebenen Contract-Typ verwendet und mit dem Service-Typ arbeitet.
        /// Dies ist eine abstrakte Version des #StartUnityServiceHost.
        ///
        /// Aufrufdelegat ist Polly's #Policy.Execute(), welches mit einem #Policy.NoOp() initialisiert ist.
        /// </summary>
        /// <param name="serviceType">Typ des Services</param>
        /// <param name="contractType">Typ des Contracts</param>
        /// <param name="serviceAddress">Der zusätzliche Pfad des Services</param>
        /// <param name="hostMode">Protokoll, welches verwendet wird</param>
        /// <param name="cancellationToken">CancellationToken, welcher das vorzeitige Ende des Vorgangs erlaubt.</param>
        /// <param name="overrideServiceBehaviors">Ersetzt alle vorher mitgegebenen ServiceBehaviors.
        /// Erfolgt keine Angabe werden alle IServiceBehaviors verwendet, welche dem Konstruktur mitgegeben wurden.</param>
        public ServiceHost StartUnityServiceHost(Type serviceType, Type contractType, string serviceAddress, DataServiceHostModeEnum hostMode, CancellationToken? cancellationToken = null, IServiceBehavior[] overrideServiceBehaviors = null)
        {
            // The policy wraps the whole creation including Open, so a retry builds a new host
            // from scratch. The token reaches only the policy; host creation itself does not
            // observe it.
            return _createWcfHostPolicy.Execute(cancelToken =>
                StartUnityServiceHostInternal(serviceType, contractType, serviceAddress, hostMode, overrideServiceBehaviors),
                cancellationToken ?? CancellationToken.None);
        }

        private ServiceHost StartUnityServiceHostInternal(Type serviceType, Type contractType, string serviceAddress, DataServiceHostModeEnum hostMode, IServiceBehavior[] overrideServiceBehaviors)
        {
            // The check runs before any host is built, so a mismatch leaves nothing to dispose.
            if (!contractType.IsInterface || !contractType.IsAssignableFrom(serviceType))
            {
                throw new ArgumentException($"Service {serviceType.Name} implementiert nicht das Interface {contractType}");
            }

            ServiceHost host;
            switch (hostMode)
            {
                case DataServiceHostModeEnum.TCP:
                    // TCP and PIPE use the bare base URI and add serviceAddress as the relative
                    // endpoint address below.
                    host = new UnityServiceHost(_container, serviceType, new[]
                        { new Uri(_uriTcp) });
                    break;

                case DataServiceHostModeEnum.HTTP:
                    // HTTP joins serviceAddress onto the base by plain string concatenation and
                    // later uses an empty endpoint address. A base "B/" with "Svc" gives "B/Svc",
                    // so a separator must be in one of the parts.
                    host = new UnityServiceHost(_container, serviceType, new[] { new Uri(_uriHttp + serviceAddress) });
                    break;

                case DataServiceHostModeEnum.PIPE:
                    host = new UnityServiceHost(_container, serviceType, new[] { new Uri(_uriPipe) });
                    break;

                default:
                    throw new NotImplementedException();
            }

            // Remove first: the behaviors collection is keyed by type, and adding a second
            // ServiceDebugBehavior would throw. With exception details off, clients get details
            // only from FaultException<T>.
            host.Description.Behaviors.Remove(typeof(ServiceDebugBehavior));
            host.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = false });

            // An override replaces the constructor behaviors entirely. An empty override array
            // means no behaviors at all, not a fallback.
            var behaviorsToApply = overrideServiceBehaviors ?? _serviceBehaviors;
            if (behaviorsToApply.Length != 0)
            {
                _logger.LogInformation("Auf {0} werden folgende ServiceBehaviors angewendet: {1}.", 
                    contractType.FullName,
                    string.Join(", ", behaviorsToApply.Select(x => x.GetType().Name)));
            }

            foreach (var serviceBehavior in 
                behaviorsToApply)
            {
                // A behavior whose type is already in the collection throws here. The same
                // instances are shared by every host this factory starts.
                host.Description.Behaviors.Add(serviceBehavior);
            }

            switch (hostMode)
            {
                case DataServiceHostModeEnum.TCP:
                    host.AddServiceEndpoint(contractType, GetTcpBindingConfigurations(), serviceAddress);

                    // Open comes last because dispatch behaviors are applied during Open.
                    // Behaviors or endpoints added afterwards would not take effect.
                    host.Open();
                    return host;

                case DataServiceHostModeEnum.HTTP:
                    var httpEndpoint = host.AddServiceEndpoint(contractType, GetHttpBindingConfigurations(), "");
                    // Only HTTP endpoints get the Hyperion formatter; TCP and PIPE keep the
                    // default serializer.
                    httpEndpoint.EndpointBehaviors.Add(new HyperionFormatterEndpointBehavior());

                    host.Open();
                    return host;

                case DataServiceHostModeEnum.PIPE:
                    host.AddServiceEndpoint(contractType, GetPipeBindingConfigurations(), serviceAddress);

                    host.Open();
                    return host;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// All three bindings use no security, a receive timeout of one day, and a maximum message
        /// size of 1048576 * 100 = 104,857,600 bytes (100 MiB).
        /// </summary>
        private static NetTcpBinding GetTcpBindingConfigurations()
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                ReceiveTimeout = new TimeSpan(1, 0, 0, 0),
                MaxReceivedMessageSize = 1048576 * 100
            };
        }

        private static BasicHttpBinding GetHttpBindingConfigurations()
        {
            return new BasicHttpBinding(BasicHttpSecurityMode.None)
            {
                ReceiveTimeout = new TimeSpan(1, 0, 0, 0),
                MaxReceivedMessageSize = 1048576 * 100
            };
        }

        private static NetNamedPipeBinding GetPipeBindingConfigurations()
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                ReceiveTimeout = new TimeSpan(1, 0, 0, 0),
                MaxReceivedMessageSize = 1048576 * 100
            };
        }
    }
}
