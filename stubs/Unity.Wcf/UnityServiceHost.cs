// Stand-in for Unity.Wcf (not served by the registry): a WCF ServiceHost whose service instances
// are resolved from a Unity container.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Unity.Wcf
{
    /// <summary>
    /// A <see cref="ServiceHost"/> for <paramref name="serviceType"/> whose instances are built by
    /// the container, so services may take their dependencies through the constructor.
    /// </summary>
    public class UnityServiceHost : ServiceHost
    {
        public UnityServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            Description.Behaviors.Add(new UnityServiceBehavior(container));
        }
    }

    /// <summary>
    /// Puts a <see cref="UnityInstanceProvider"/> on every endpoint of the service's own contracts.
    /// </summary>
    internal class UnityServiceBehavior : IServiceBehavior
    {
        private readonly IUnityContainer _container;

        public UnityServiceBehavior(IUnityContainer container)
        {
            _container = container;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                if (!(channelDispatcherBase is ChannelDispatcher channelDispatcher))
                    continue;

                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // Endpoints the host adds itself (metadata) keep their own instancing.
                    if (!IsServiceContract(serviceDescription, endpointDispatcher))
                        continue;

                    endpointDispatcher.DispatchRuntime.InstanceProvider =
                        new UnityInstanceProvider(_container, serviceDescription.ServiceType);
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        private static bool IsServiceContract(ServiceDescription serviceDescription, EndpointDispatcher endpointDispatcher)
        {
            foreach (var endpoint in serviceDescription.Endpoints)
            {
                if (endpoint.Contract.Name == endpointDispatcher.ContractName
                    && endpoint.Contract.Namespace == endpointDispatcher.ContractNamespace
                    && endpoint.Contract.ContractType != null
                    && endpoint.Contract.ContractType.IsAssignableFrom(serviceDescription.ServiceType))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Resolves a service instance from the container for each instance context; the container's
    /// lifetime managers decide whether it is new or shared.
    /// </summary>
    internal class UnityInstanceProvider : IInstanceProvider
    {
        private readonly IUnityContainer _container;
        private readonly Type _serviceType;

        public UnityInstanceProvider(IUnityContainer container, Type serviceType)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _serviceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return GetInstance(instanceContext, null);
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return _container.Resolve(_serviceType);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }
    }
}
