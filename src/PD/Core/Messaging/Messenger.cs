using System;
using System.Collections.Generic;
using System.Linq;

namespace PD.Core.Messaging
{
    /// <summary>
    /// Thread-safe messenger. Handlers run synchronously on the publisher's thread, in the order
    /// they subscribed; a handler without a payload gets only publishes without a payload.
    /// </summary>
    public class Messenger : IMessenger
    {
        private class Subscription
        {
            public object Subscriber;
            public string Key;
            public Type PayloadType;
            public Action<object> Handler;
        }

        private readonly object _sync = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Subscribe<T>(object subscriber, string key, Action<T> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            Add(subscriber, key, typeof(T), p => handler((T)p));
        }

        public void Subscribe(object subscriber, string key, Action handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            Add(subscriber, key, null, p => handler());
        }

        public void Publish(string key)
        {
            foreach (var subscription in Find(key, s => s.PayloadType == null))
            {
                subscription.Handler(null);
            }
        }

        public void Publish<T>(string key, T payload)
        {
            // A null payload goes to the handlers whose type can hold the published type.
            var matches = Find(key, s => s.PayloadType != null &&
                                         (payload != null ? s.PayloadType.IsInstanceOfType(payload) : s.PayloadType.IsAssignableFrom(typeof(T))));

            foreach (var subscription in matches)
            {
                subscription.Handler(payload);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_sync)
            {
                _subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
            }
        }

        private void Add(object subscriber, string key, Type payloadType, Action<object> handler)
        {
            lock (_sync)
            {
                _subscriptions.Add(new Subscription { Subscriber = subscriber, Key = key, PayloadType = payloadType, Handler = handler });
            }
        }

        private Subscription[] Find(string key, Func<Subscription, bool> filter)
        {
            // A snapshot, so handlers may subscribe or unsubscribe while the message is delivered.
            lock (_sync)
            {
                return _subscriptions.Where(s => s.Key == key && filter(s)).ToArray();
            }
        }
    }
}
