using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using QUAVABEX.Collections;
using QUAVABEX.Graph;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.WCF.Behaviors
{
    /// <summary>
    /// Operation behavior that wraps the dispatch invoker so that exceptions matching a declared
    /// fault detail type are rethrown as FaultException&lt;T&gt;.
    /// </summary>
    public class AutoExToFaultOpBehavior : IOperationBehavior
    {
        private readonly ILogger _logger;

        public AutoExToFaultOpBehavior(ILogger logger)
        {
            _logger = logger;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }

        /// <summary>
        /// Sammelt alle Exception-Typen, welche über eine FaultException&lt;T&gt; propagiert werden können,
        /// und ersetzt den Invoker der Operation durch einen AutoExToFaultOpInvoker.
        /// </summary>
        /// <param name="operationDescription">Beschreibung der Operation mit den deklarierten Faults</param>
        /// <param name="dispatchOperation">Dispatch-Operation, deren Invoker ersetzt wird</param>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // Only fault contracts whose detail type is an Exception subtype count; other declared
            // faults are ignored. The query is deferred and is enumerated once, when the invoker
            // copies it into a set.
            var handledExceptions = 
                from f in operationDescription.Faults
                let detailType = f.DetailType 
                where typeof(Exception).IsAssignableFrom(detailType) 
                select detailType;

            // The existing invoker is wrapped, so applying this behavior twice to one operation
            // nests two wrappers.
            dispatchOperation.Invoker = new AutoExToFaultOpInvoker(operationDescription.Name, dispatchOperation.Invoker, handledExceptions, _logger);
        }

        public void Validate(OperationDescription operationDescription) { }
    }
}
