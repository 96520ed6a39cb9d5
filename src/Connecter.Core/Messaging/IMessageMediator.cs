using System;
using System.Windows.Threading;

namespace Connecter.Messaging
{
    /// <summary>
    /// Routes messages by string key or by message type. Handlers are keyed by delegate, so
    /// unregistering needs the same delegate instance.
    /// </summary>
    public interface IMessageMediator : IDispatcherObject<IMessageMediator>, IDispatcherObject
    {
        void Register(Object view);
        void Unregister(Object view);

        void RegisterHandler(String key, Action handler);
        void RegisterHandler<T>(String key, Action<T> handler);

        void RegisterHandler<T>(Action<T> handler);

        void UnregisterHandler(String key, Action handler);
        void UnregisterHandler<T>(String key, Action<T> handler);
        void UnregisterHandler<T>(Action<T> handler);

        /// <summary>
        /// The Boolean result reports whether the message was delivered.
        /// </summary>
        Boolean SendMessage<T>(String key, T message);
        Boolean SendMessage<T>(T message);
    }
}
