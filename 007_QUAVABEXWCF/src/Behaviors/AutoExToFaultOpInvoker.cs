/*
 * Wraps an operation invoker so that an exception from a synchronous call is rethrown as
 * FaultException<T> when its type is, or derives from, one of the declared exception types. The
 * constructor ranks the declared types once into a priority table. At call time
 * HandledFaultExceptionDetailFromExc looks up the thrown type, first in a cache seeded with the
 * declared types and then by scanning the table. Invoke builds the fault from the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using QUAVABEX.Collections;
using QUAVABEX.Graph;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.WCF.Behaviors
{
    public class AutoExToFaultOpInvoker : IOperationInvoker
    {
        private readonly string _operationName;
        private readonly IOperationInvoker _innerOpInvoker;
        /// <summary>
        /// Maps each declared type to its rank. When several declared types match a thrown
        /// exception, the one with the highest value wins.
        /// </summary>
        private readonly IDictionary<Type, int> _declaredExceptionsToPriority;
        /// <summary>
        /// Cache from a thrown exception type to the declared detail type chosen for it. It starts
        /// as the identity map over the declared types and grows at runtime.
        /// </summary>
        private readonly IDictionary<Type, Type> _allHandledExceptionsToDetail;
        private readonly ILogger _logger;

        public AutoExToFaultOpInvoker(string operationName, IOperationInvoker innerOpInvoker, IEnumerable<Type> handledExceptions, ILogger logger)
        {
            _operationName = operationName ?? throw new ArgumentNullException(nameof(operationName));
            _innerOpInvoker = innerOpInvoker ?? throw new ArgumentNullException(nameof(innerOpInvoker));

            // Duplicates are dropped here, so a type declared twice gets a single entry.
            var distinctExc = new HashSet<Type>(handledExceptions ?? throw new ArgumentNullException(nameof(handledExceptions)));

            // Returns the other declared types that derive from superClass; these define the arcs
            // the graph helpers below work on.
            IEnumerable<Type> SubTypesIn(Type superClass)
                => distinctExc.Where(e => e != superClass && superClass.IsAssignableFrom(e));

            var inGraph = Graph<Type>.CreateInArcsFromOutArcs(distinctExc, SubTypesIn);

            var (collapsedSortedSources, sortedNodeSets) = Graph<Type>.TopologicalSort<NodeSet<Type>>(Graph<Type>.CreateGraphNodeSetFrom(distinctExc, inGraph, SubTypesIn));

            _declaredExceptionsToPriority = new Dictionary<Type, int>(distinctExc.Count);

            foreach (var exceptionType in collapsedSortedSources)
            {
                _declaredExceptionsToPriority[exceptionType.Data] = -1;
            }

            // Runs after the loop over the sources, so a type present in both ends up with its
            // node-set index instead of -1.
            foreach (var tuple in sortedNodeSets.WithIndex())
            {
                foreach (var exceptionType in tuple.Item1)
                {
                    _declaredExceptionsToPriority[exceptionType.Data] = tuple.Item2;
                }
            }

            // A concurrent dictionary because Invoke may run on several threads at once, and each
            // of them can add entries through the lookup below.
            _allHandledExceptionsToDetail = new ConcurrentDictionary<Type, Type>(distinctExc.ToDictionary(x => x, x => x));
            _logger = logger;
        }

        /// <summary>
        /// Liefert den Exception-Typ, welcher bereits an den FaultException<> für den übergebenen Exception
        /// propagiert wird, gemäß einem feste Schema.
        /// </summary>
        /// <returns>Exception-Typ für FaultException<>, falls #exceptionType nicht unterstützt wird null.</returns>
        private Type HandledFaultExceptionDetailFromExc(Type exceptionType)
        {
            if (_allHandledExceptionsToDetail.TryGetValue(exceptionType, out var detailExceptionType))
                return detailExceptionType;

            //Derzeit werden einfach die ersten angeforderten Detail-Typen verwendet.
            var type = _declaredExceptionsToPriority
                .Where(t => t.Key.IsAssignableFrom(exceptionType))
                .OrderByDescending(t => t.Value)
                .Select(t => t.Key)
                .FirstOrDefault();

            // Example: with ArgumentException ranked 0 and ArgumentNullException ranked 1, a
            // thrown ArgumentOutOfRangeException matches only ArgumentException, which is returned
            // and cached. A type that matches nothing yields null, is not cached, and is scanned
            // again on every later throw.
            if (type != null)
            {
                _allHandledExceptionsToDetail[exceptionType] = type;
            }

            return type;
        }

        public bool IsSynchronous => _innerOpInvoker.IsSynchronous;
        public object[] AllocateInputs() => _innerOpInvoker.AllocateInputs();

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            _logger?.LogTrace("Invoking {0} with inputs ({1}).", _operationName, string.Join(", ", inputs));
            try
            {
                var retVal = _innerOpInvoker.Invoke(instance, inputs, out outputs);
                _logger?.LogTrace("Invoked {0} with inputs ({1}) resulting in outputs ({2}).", _operationName, string.Join(", ", inputs), string.Join(", ", outputs));
                return retVal;
            }
            catch (Exception e)
            {
                var translateException = HandledFaultExceptionDetailFromExc(e.GetType());
                if (translateException != null)
                {
                    _logger?.LogError(e, "While invoking {0} an exception, which will be transformed to a FaultException<T>, occurred.", _operationName);
                    // The caught exception itself becomes the fault detail. It fits because the
                    // detail type was chosen as its own type or one of its base types.
                    throw Activator.CreateInstance(typeof(FaultException<>).MakeGenericType(translateException), e) as Exception;
                }

                _logger?.LogCritical(e, "While invoking {0} an exception, which is not transformed to a FaultException<T>, occurred.", _operationName);
                // Exceptions outside the declared types are rethrown unchanged, keeping their
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// Asynchronous calls go straight to the inner invoker, so the translation and logging
        /// above apply only to Invoke.
        /// </summary>
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => _innerOpInvoker.InvokeBegin(instance, inputs, callback, state);
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => _innerOpInvoker.InvokeEnd(instance, out outputs, result);
    }
}
