/*
 * On the service side only, replaces the operation's invoker with an AutoExTranslationOpInvoker
 * built around the previous invoker, the operation name, the translation table and the logger. The
 * client side and validation are left untouched.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.WCF.Behaviors
{
    public class AutoExTranslationOpBehavior : IOperationBehavior
    {
        /// <summary>
        /// Keyed by exception type; each function turns a caught exception into the one to throw
        /// instead. The same table instance is handed to every invoker this behavior creates.
        /// </summary>
        private readonly IReadOnlyDictionary<Type, Func<Exception, Exception>> _translationTable;
        private readonly ILogger _logger;

        public AutoExTranslationOpBehavior(IReadOnlyDictionary<Type, Func<Exception, Exception>> translationTable, ILogger logger)
        {
            _translationTable = translationTable;
            _logger = logger;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = new AutoExTranslationOpInvoker(operationDescription.Name, dispatchOperation.Invoker, _translationTable, _logger);
        }

        public void Validate(OperationDescription operationDescription) { }
    }
}
