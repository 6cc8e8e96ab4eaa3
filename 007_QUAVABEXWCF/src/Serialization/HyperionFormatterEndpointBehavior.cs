/*
 * Attaches a HyperionFormatterOperationBehavior to each operation of the endpoint's contract, on
 * both the client and the dispatch side, while binding parameters and validation are left
 * untouched.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace QUAVABEX.WCF.Serialization
{
    public class HyperionFormatterEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Adds one formatter behavior per operation with no check for an existing one, unlike
            // the dispatch side.
            foreach (var op in endpoint.Contract.Operations)
                op.Behaviors.Add(new HyperionFormatterOperationBehavior());
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Find skips operations that already carry a formatter behavior, so this method never
            // adds a second one.
            foreach (var op in endpoint.Contract.Operations)
                if (op.Behaviors.Find<HyperionFormatterOperationBehavior>() == null)
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
        }

        public void Validate(ServiceEndpoint endpoint)
        { }
    }
}
