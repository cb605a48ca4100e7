// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events): typed events that
// handlers subscribe to and publishers raise. Handlers are held strongly and run synchronously on
// the publisher's thread, in the order they subscribed.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Hands out one instance of each event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>Base of every event the aggregator holds.</summary>
    public abstract class EventBase
    {
    }

    /// <summary>Identifies one subscription.</summary>
    public class SubscriptionToken
    {
    }

    /// <summary>An event carrying a payload of type TPayload.</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscriptions =
            new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        /// <summary>Runs every handler on the calling thread; one subscribed while publishing waits for the next publish.</summary>
        public void Publish(TPayload payload)
        {
            KeyValuePair<SubscriptionToken, Action<TPayload>>[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }
            foreach (var subscription in subscriptions)
            {
                subscription.Value(payload);
            }
        }
    }
}
