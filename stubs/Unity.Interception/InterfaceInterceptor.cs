// Stand-in for Unity.Interception (not served by the registry): interface interception through a
// RealProxy that implements the intercepted interface and hands every call to the behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Unity.Interception.InterceptionBehaviors;

namespace Unity.Interception.Interceptors.InstanceInterceptors
{
    /// <summary>Wraps an existing instance in a proxy for the given type.</summary>
    public interface IInstanceInterceptor
    {
        bool CanIntercept(Type t);

        object CreateProxy(Type t, object target, IEnumerable<IInterceptionBehavior> behaviors);
    }
}

namespace Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception
{
    /// <summary>Intercepts calls made through an interface.</summary>
    public class InterfaceInterceptor : IInstanceInterceptor
    {
        public bool CanIntercept(Type t) => t != null && t.IsInterface;

        public object CreateProxy(Type t, object target, IEnumerable<IInterceptionBehavior> behaviors)
        {
            if (!CanIntercept(t))
            {
                throw new ArgumentException($"Type {t} is not an interface and cannot be intercepted by {nameof(InterfaceInterceptor)}.", nameof(t));
            }

            if (target == null) throw new ArgumentNullException(nameof(target));
            return new InterfaceProxy(t, target, new InterceptionPipeline(behaviors.ToList())).GetTransparentProxy();
        }

        private class InterfaceProxy : RealProxy
        {
            private readonly object _target;
            private readonly InterceptionPipeline _pipeline;

            public InterfaceProxy(Type interfaceType, object target, InterceptionPipeline pipeline)
                : base(interfaceType)
            {
                _target = target;
                _pipeline = pipeline;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var args = call.Args;
                var result = _pipeline.Invoke(new MethodInvocation(_target, call.MethodBase, args));
                if (result.Exception != null)
                {
                    return new ReturnMessage(result.Exception, call);
                }

                // The target updated ref and out arguments in place.
                return new ReturnMessage(result.ReturnValue, args, args.Length, call.LogicalCallContext, call);
            }
        }
    }
}
