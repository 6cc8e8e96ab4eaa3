// Stand-in for Unity.Interception (not served by the registry): the call pipeline types that
// interception behaviours see. Written from the parts' callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity.Interception.PolicyInjection.Pipeline
{
    /// <summary>One intercepted call: the target, the method and its arguments.</summary>
    public interface IMethodInvocation
    {
        object Target { get; }
        MethodBase MethodBase { get; }
        object[] Arguments { get; }
        IMethodReturn CreateMethodReturn(object returnValue, params object[] outputs);
        IMethodReturn CreateExceptionMethodReturn(Exception ex);
    }

    /// <summary>The outcome of an intercepted call: a return value or an exception.</summary>
    public interface IMethodReturn
    {
        object ReturnValue { get; set; }
        Exception Exception { get; set; }
    }

    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();
}

namespace Unity.Interception.InterceptionBehaviors
{
    using Unity.Interception.PolicyInjection.Pipeline;

    /// <summary>A link in the interception pipeline.</summary>
    public interface IInterceptionBehavior
    {
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);
        IEnumerable<Type> GetRequiredInterfaces();
        bool WillExecute { get; }
    }
}
