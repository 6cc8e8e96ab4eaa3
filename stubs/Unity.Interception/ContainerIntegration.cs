// Stand-in for Unity.Interception (not served by the registry): the container extension and the
// injection members that switch interception on for a registration.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Builder;
using Unity.Extension;
using Unity.Injection;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.Interceptors.InstanceInterceptors;
using Unity.Policy;
using Unity.Strategies;

namespace Unity.Interception.ContainerIntegration
{
    /// <summary>
    /// Adds the strategy that wraps resolved instances of registrations carrying an
    /// <see cref="Interceptor{TInterceptor}" /> into a proxy running their behaviours.
    /// </summary>
    public class Interception : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // After the lifetime strategy: the proxy, not the bare target, is what a lifetime manager keeps.
            Context.Strategies.Add(new InstanceInterceptionStrategy(), UnityBuildStage.Lifetime);
        }
    }

    /// <summary>The interception settings of one registration.</summary>
    internal class InterceptionPolicy
    {
        public Type InterceptedType { get; set; }

        public IInstanceInterceptor Interceptor { get; set; }

        public List<Type> BehaviorTypes { get; } = new List<Type>();

        public static InterceptionPolicy GetOrAdd(IPolicySet policies)
        {
            if (!(policies.Get(typeof(InterceptionPolicy)) is InterceptionPolicy policy))
            {
                policy = new InterceptionPolicy();
                policies.Set(typeof(InterceptionPolicy), policy);
            }

            return policy;
        }
    }

    /// <summary>Sets the interceptor used for the registration.</summary>
    public class Interceptor<TInterceptor> : InjectionMember
        where TInterceptor : IInstanceInterceptor, new()
    {
        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedToType, string name, ref TPolicySet policies)
        {
            var policy = InterceptionPolicy.GetOrAdd(policies);
            policy.InterceptedType = registeredType;
            policy.Interceptor = new TInterceptor();
        }
    }

    /// <summary>Adds a behaviour, resolved from the container, to the registration's interception pipeline.</summary>
    public class InterceptionBehavior<TBehavior> : InjectionMember
        where TBehavior : IInterceptionBehavior
    {
        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedToType, string name, ref TPolicySet policies)
        {
            InterceptionPolicy.GetOrAdd(policies).BehaviorTypes.Add(typeof(TBehavior));
        }
    }

    internal class InstanceInterceptionStrategy : BuilderStrategy
    {
        public override void PostBuildUp(ref BuilderContext context)
        {
            if (context.Existing == null || !(context.Registration?.Get(typeof(InterceptionPolicy)) is InterceptionPolicy policy)
                || policy.Interceptor == null || !policy.Interceptor.CanIntercept(policy.InterceptedType))
            {
                return;
            }

            var container = context.Container;
            var behaviors = policy.BehaviorTypes
                .Select(t => (IInterceptionBehavior)container.Resolve(t, null))
                .Where(b => b.WillExecute)
                .ToList();
            if (behaviors.Count == 0)
            {
                return;
            }

            context.Existing = policy.Interceptor.CreateProxy(policy.InterceptedType, context.Existing, behaviors);
        }
    }
}
