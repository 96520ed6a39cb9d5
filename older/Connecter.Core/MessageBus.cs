/*
 * Static, process-wide hub that routes messages and domain events through two separate dispatchers
 * created once. Handlers registered here receive what the Send and Publish methods dispatch. The
 * Async variants run the same dispatch on a thread-pool task, so handlers then run off the
 * caller's thread and exceptions surface through the returned Task.
 */
using Connecter.Utils;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System;

namespace Connecter
{
    public static class MessageBus
    {
        static readonly EventDispatcher mEventDispatcher = new EventDispatcher();
        static readonly MessageDispatcher<IMessage> mMessageDispatcher = new MessageDispatcher<IMessage>();

        #region Message

        public static void RegistedMessageHandler<TMessage>(Action<TMessage> handler) where TMessage : IMessage
        {
            mMessageDispatcher.RegisterHandler<TMessage>(handler);
        }

        #endregion

        #region Event

        public static void RegisterEventHandler<TEvent>(Action<TEvent> handler, EventRegistrationOptions options = EventRegistrationOptions.None) where TEvent : IDomainEvent
        {
            mEventDispatcher.RegisterHandler<TEvent>(handler, options);
        }

        public static void UnregisterEventHandler<TEvent>(Action<TEvent> handler) where TEvent : IDomainEvent
        {
            mEventDispatcher.UnregisterHandler<TEvent>(handler);
        }

        #endregion

        #region Publishing messages and events

        public static void SendMessage<TMessage>(TMessage message) where TMessage : IMessage
        {
            mMessageDispatcher.Dispatch(message);
        }

        /// <summary>
        /// The message is captured by the lambda, and dispatch happens whenever the thread pool
        /// runs the task.
        /// </summary>
        public static Task SendMessageAsync<TMessage>(TMessage message) where TMessage : IMessage
        {
            return Task.Run(() =>
            {
                mMessageDispatcher.Dispatch(message);
            });
        }

        public static void PublishEvent(IDomainEvent domainEvent)
        {
            mEventDispatcher.Dispatch(domainEvent);
        }

        public static Task PublishEventAsync(IDomainEvent domainEvent)
        {
            // Routes through PublishEvent, so the synchronous and asynchronous paths share the
            // same dispatch.
            return Task.Run(() =>
            {
                PublishEvent(domainEvent);
            });
        }

        #endregion
    }
}
