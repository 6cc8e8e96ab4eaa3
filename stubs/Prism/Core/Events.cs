// Stand-in for Prism 7 (Prism.Core: Prism.Events), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Hands out one event instance per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    var newEvent = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = newEvent;
                    return newEvent;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>Identifies one subscription so it can be removed.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribe = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _token.GetHashCode();

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    /// <summary>Reference to a delegate, held strongly or weakly.</summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null)
                throw new ArgumentNullException(nameof(@delegate));
            if (keepReferenceAlive || @delegate.Target == null)
            {
                _strong = @delegate;
            }
            else
            {
                _target = new WeakReference(@delegate.Target);
                _method = @delegate.GetMethodInfo();
                _delegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_strong != null)
                    return _strong;
                var target = _target.Target;
                return target == null ? null : _method.CreateDelegate(_delegateType, target);
            }
        }

        public bool TargetEquals(Delegate other)
        {
            if (_strong != null)
                return _strong.Equals(other);
            return other != null && _target.Target == other.Target && _method.Equals(other.GetMethodInfo());
        }
    }

    /// <summary>Base of the events the aggregator hands out: keeps the subscriptions.</summary>
    public abstract class EventBase
    {
        internal interface ISubscription
        {
            SubscriptionToken Token { get; }
            Action<object[]> GetExecutionStrategy();
        }

        internal readonly List<ISubscription> Subscriptions = new List<ISubscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        internal SubscriptionToken InternalSubscribe(Func<SubscriptionToken, ISubscription> create)
        {
            var token = new SubscriptionToken(Unsubscribe);
            var subscription = create(token);
            lock (Subscriptions)
                Subscriptions.Add(subscription);
            return token;
        }

        internal void InternalPublish(params object[] arguments)
        {
            var strategies = new List<Action<object[]>>();
            lock (Subscriptions)
            {
                // Subscriptions whose subscriber was collected are dropped here.
                for (int i = Subscriptions.Count - 1; i >= 0; i--)
                {
                    var strategy = Subscriptions[i].GetExecutionStrategy();
                    if (strategy == null)
                        Subscriptions.RemoveAt(i);
                    else
                        strategies.Insert(0, strategy);
                }
            }
            foreach (var strategy in strategies)
                strategy(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
                Subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (Subscriptions)
                return Subscriptions.Any(s => s.Token.Equals(token));
        }

        internal void Dispatch(ThreadOption threadOption, Action action)
        {
            switch (threadOption)
            {
                case ThreadOption.UIThread:
                    if (SynchronizationContext == null)
                        throw new InvalidOperationException("Für ThreadOption.UIThread muss der EventAggregator auf dem UI-Thread erzeugt werden.");
                    SynchronizationContext.Post(_ => action(), null);
                    break;
                case ThreadOption.BackgroundThread:
                    Task.Run(action);
                    break;
                default:
                    action();
                    break;
            }
        }
    }

    /// <summary>Event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        private sealed class Subscription : ISubscription
        {
            public DelegateReference Action;
            public ThreadOption ThreadOption;
            public PubSubEvent Owner;
            public SubscriptionToken Token { get; set; }

            public Action<object[]> GetExecutionStrategy()
            {
                var action = (Action)Action.Target;
                if (action == null)
                    return null;
                return _ => Owner.Dispatch(ThreadOption, action);
            }
        }

        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread, false);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            var reference = new DelegateReference(action, keepSubscriberReferenceAlive);
            return InternalSubscribe(token => new Subscription { Action = reference, ThreadOption = threadOption, Owner = this, Token = token });
        }

        public virtual void Publish() => InternalPublish();

        public virtual void Unsubscribe(Action subscriber)
        {
            lock (Subscriptions)
                Subscriptions.RemoveAll(s => ((Subscription)s).Action.TargetEquals(subscriber));
        }

        public virtual bool Contains(Action subscriber)
        {
            lock (Subscriptions)
                return Subscriptions.Any(s => ((Subscription)s).Action.TargetEquals(subscriber));
        }
    }

    /// <summary>Event with a payload of type TPayload.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private sealed class Subscription : ISubscription
        {
            public DelegateReference Action;
            public DelegateReference Filter;
            public ThreadOption ThreadOption;
            public PubSubEvent<TPayload> Owner;
            public SubscriptionToken Token { get; set; }

            public Action<object[]> GetExecutionStrategy()
            {
                var action = (Action<TPayload>)Action.Target;
                var filter = Filter == null ? (Predicate<TPayload>)(_ => true) : (Predicate<TPayload>)Filter.Target;
                if (action == null || filter == null)
                    return null;
                return args =>
                {
                    var payload = args != null && args.Length > 0 && args[0] != null ? (TPayload)args[0] : default(TPayload);
                    if (filter(payload))
                        Owner.Dispatch(ThreadOption, () => action(payload));
                };
            }
        }

        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            var actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            var filterReference = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive);
            return InternalSubscribe(token => new Subscription { Action = actionReference, Filter = filterReference, ThreadOption = threadOption, Owner = this, Token = token });
        }

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
                Subscriptions.RemoveAll(s => ((Subscription)s).Action.TargetEquals(subscriber));
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
                return Subscriptions.Any(s => ((Subscription)s).Action.TargetEquals(subscriber));
        }
    }
}
