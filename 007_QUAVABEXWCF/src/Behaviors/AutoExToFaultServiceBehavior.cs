/*
 * When the host applies dispatch behaviors, this service behavior gives every operation of every
 * endpoint's contract an AutoExToFaultOpBehavior that shares this logger. As a result, each
 * operation's invoker is wrapped to turn declared exceptions into faults.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.WCF.Behaviors
{
    public class AutoExToFaultServiceBehavior : IServiceBehavior
    {
        private readonly ILogger _logger;

        public AutoExToFaultServiceBehavior(ILogger logger)
        {
            _logger = logger;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase)
        {
            //Manipuliert für alle mit [OperationContract] annotierte Methoden im Contract (für alle Endpunkte)
            foreach (var endpoint in serviceDescription.Endpoints)
            {
                foreach (var operation in endpoint.Contract.Operations)
                {
                    // The check keeps a single instance per operation, so an operation that is
                    // visited again or already carries the behavior is not wrapped twice.
                    if (operation.Behaviors.Find<AutoExToFaultOpBehavior>() == null)
                        operation.Behaviors.Add(new AutoExToFaultOpBehavior(_logger)); // Behaviors: dieselbe Sammlung, OperationBehaviors fehlt unter Mono
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription,
                ServiceHostBase serviceHostBase)
        {
        }
    }
}
