using System;
using System.Collections.Generic;
using System.ServiceModel.Dispatcher;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.WCF.Behaviors
{
    /// <summary>
    /// Ruft die Operation auf und übersetzt dabei geworfene Exceptions gemäß der Übersetzungstabelle.
    /// Es gilt der Eintrag des nächstliegenden Basistyps; Exceptions ohne Eintrag bleiben unverändert.
    /// </summary>
    public class AutoExTranslationOpInvoker : IOperationInvoker
    {
        private readonly string _operationName;
        private readonly IOperationInvoker _innerOpInvoker;
        private readonly IReadOnlyDictionary<Type, Func<Exception, Exception>> _translationTable;
        private readonly ILogger _logger;

        public AutoExTranslationOpInvoker(string operationName, IOperationInvoker innerOpInvoker, IReadOnlyDictionary<Type, Func<Exception, Exception>> translationTable, ILogger logger)
        {
            _operationName = operationName ?? throw new ArgumentNullException(nameof(operationName));
            _innerOpInvoker = innerOpInvoker ?? throw new ArgumentNullException(nameof(innerOpInvoker));
            _translationTable = translationTable ?? throw new ArgumentNullException(nameof(translationTable));
            _logger = logger;
        }

        private Func<Exception, Exception> TranslationFor(Type exceptionType)
        {
            for (var type = exceptionType; type != null; type = type.BaseType)
            {
                if (_translationTable.TryGetValue(type, out var translation))
                    return translation;
            }

            return null;
        }

        public bool IsSynchronous => _innerOpInvoker.IsSynchronous;
        public object[] AllocateInputs() => _innerOpInvoker.AllocateInputs();

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            try
            {
                return _innerOpInvoker.Invoke(instance, inputs, out outputs);
            }
            catch (Exception e)
            {
                var translation = TranslationFor(e.GetType());
                if (translation == null)
                    throw;

                var translated = translation(e);
                _logger?.LogError(e, "While invoking {0} an exception occurred, which is translated to {1}.", _operationName, translated?.GetType().Name);
                if (translated == null || ReferenceEquals(translated, e))
                    throw;
                throw translated;
            }
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => _innerOpInvoker.InvokeBegin(instance, inputs, callback, state);
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => _innerOpInvoker.InvokeEnd(instance, out outputs, result);
    }
}
