// Stand-in for Unity.Interception (not served by the registry): runs one intercepted call through the
// behaviours and then the target. Written from the parts' callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Unity.Interception
{
    /// <summary>The outcome of one call: a return value or an exception.</summary>
    internal class MethodReturn : IMethodReturn
    {
        public MethodReturn(object returnValue)
        {
            ReturnValue = returnValue;
        }

        public MethodReturn(Exception exception)
        {
            Exception = exception;
        }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }
    }

    internal class MethodInvocation : IMethodInvocation
    {
        public MethodInvocation(object target, MethodBase methodBase, object[] arguments)
        {
            Target = target;
            MethodBase = methodBase;
            Arguments = arguments;
        }

        public object Target { get; }

        public MethodBase MethodBase { get; }

        public object[] Arguments { get; }

        public IMethodReturn CreateMethodReturn(object returnValue, params object[] outputs) =>
            new MethodReturn(returnValue);

        public IMethodReturn CreateExceptionMethodReturn(Exception ex) => new MethodReturn(ex);
    }

    /// <summary>Calls the behaviours in order; the last link calls the target's method.</summary>
    internal class InterceptionPipeline
    {
        private readonly IList<IInterceptionBehavior> _behaviors;

        public InterceptionPipeline(IList<IInterceptionBehavior> behaviors)
        {
            _behaviors = behaviors;
        }

        public IMethodReturn Invoke(IMethodInvocation input)
        {
            var index = 0;
            GetNextInterceptionBehaviorDelegate getNext = null;
            getNext = () =>
            {
                if (index < _behaviors.Count)
                {
                    return _behaviors[index++].Invoke;
                }

                return (invocation, _) => InvokeTarget(invocation);
            };

            return getNext()(input, getNext);
        }

        private static IMethodReturn InvokeTarget(IMethodInvocation input)
        {
            try
            {
                var result = input.MethodBase.Invoke(input.Target, input.Arguments);
                return input.CreateMethodReturn(result, input.Arguments);
            }
            catch (TargetInvocationException ex)
            {
                return input.CreateExceptionMethodReturn(ex.InnerException);
            }
        }
    }
}
