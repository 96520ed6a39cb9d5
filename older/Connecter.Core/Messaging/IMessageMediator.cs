/*
 * Mediator that registers views, and handlers keyed by string, by message type T, or both.
 * SendMessage returns a bool for each send, and the mediator is also an IDispatcherObject of
 * itself.
 */
using System;

namespace Connecter.Messaging
{
	public interface IMessageMediator : IDispatcherObject<IMessageMediator>
    {
        void Register(object view);

        void Unregister(object view);

        void RegisterHandler(string key, Action handler);

        void RegisterHandler<T>(string key, Action<T> handler);

        void RegisterHandler<T>(Action<T> handler);


        void UnregisterHandler(string key, Action handler);

        void UnregisterHandler<T>(string key, Action<T> handler);

        void UnregisterHandler<T>(Action<T> handler);


        bool SendMessage<T>(string key, T message);

        bool SendMessage<T>(T message);
	}
}
