using System;

namespace PD.Core.Messaging
{
    /// <summary>
    /// Publishes messages by key; a subscriber gets a message only when both its key and its
    /// payload type match. Delivery is synchronous, on the publisher's thread.
    /// </summary>
    public interface IMessenger
    {
        void Subscribe<T>(object subscriber, string key, Action<T> handler);
        void Subscribe(object subscriber, string key, Action handler);
        void Publish(string key);
        void Publish<T>(string key, T payload);
        void Unsubscribe(object subscriber);
    }

    public interface IMessageListener
    {
        void Start();
    }
}
