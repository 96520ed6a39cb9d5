using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Messaging
{
    /// <summary>
    /// The application's message mediator. A string sent on its own is a key: it reaches the
    /// handlers registered under that key (SendMessage&lt;string&gt;("RestartApplicationMessage")),
    /// as well as the handlers registered for string messages. Handlers run on the sender's thread,
    /// and an exception of a handler reaches the sender.
    /// </summary>
    [Export(typeof(IMessageMediator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageMediator : DispatcherObjectBase<IMessageMediator>, IMessageMediator
    {
        private readonly object mLock = new object();
        private readonly Dictionary<string, List<Delegate>> mKeyHandlers = new Dictionary<string, List<Delegate>>();
        private readonly Dictionary<Type, List<Delegate>> mTypeHandlers = new Dictionary<Type, List<Delegate>>();

        [ImportingConstructor]
        public MessageMediator(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        /// <summary>
        /// Handlers are registered delegate by delegate, so a view has nothing to register itself.
        /// </summary>
        public void Register(object view)
        {
        }

        /// <summary>
        /// Removes every handler whose target is the view.
        /// </summary>
        public void Unregister(object view)
        {
            lock (mLock)
            {
                foreach (var list in mKeyHandlers.Values.Concat(mTypeHandlers.Values))
                {
                    list.RemoveAll(h => ReferenceEquals(h.Target, view));
                }
            }
        }

        public void RegisterHandler(string key, Action handler)
        {
            Add(mKeyHandlers, key, handler);
        }

        public void RegisterHandler<T>(string key, Action<T> handler)
        {
            Add(mKeyHandlers, key, handler);
        }

        public void RegisterHandler<T>(Action<T> handler)
        {
            Add(mTypeHandlers, typeof(T), handler);
        }

        public void UnregisterHandler(string key, Action handler)
        {
            Remove(mKeyHandlers, key, handler);
        }

        public void UnregisterHandler<T>(string key, Action<T> handler)
        {
            Remove(mKeyHandlers, key, handler);
        }

        public void UnregisterHandler<T>(Action<T> handler)
        {
            Remove(mTypeHandlers, typeof(T), handler);
        }

        public bool SendMessage<T>(string key, T message)
        {
            var delivered = false;
            foreach (var handler in Snapshot(mKeyHandlers, key))
            {
                delivered |= Invoke(handler, message);
            }
            return delivered;
        }

        public bool SendMessage<T>(T message)
        {
            var delivered = false;
            var key = message as string;
            if (key != null)
            {
                foreach (var handler in Snapshot(mKeyHandlers, key))
                {
                    delivered |= Invoke(handler, message);
                }
            }
            var type = message == null ? typeof(T) : message.GetType();
            foreach (var handler in Snapshot(mTypeHandlers, type))
            {
                delivered |= Invoke(handler, message);
            }
            return delivered;
        }

        private static bool Invoke<T>(Delegate handler, T message)
        {
            if (handler is Action action)
            {
                action();
                return true;
            }
            if (handler is Action<T> typed)
            {
                typed(message);
                return true;
            }
            if (message != null && handler.GetType().GetGenericArguments().FirstOrDefault()?.IsInstanceOfType(message) == true)
            {
                handler.DynamicInvoke(message);
                return true;
            }
            return false;
        }

        private void Add<TKey>(Dictionary<TKey, List<Delegate>> handlers, TKey key, Delegate handler)
        {
            lock (mLock)
            {
                List<Delegate> list;
                if (!handlers.TryGetValue(key, out list))
                {
                    handlers[key] = list = new List<Delegate>();
                }
                list.Add(handler);
            }
        }

        private void Remove<TKey>(Dictionary<TKey, List<Delegate>> handlers, TKey key, Delegate handler)
        {
            lock (mLock)
            {
                List<Delegate> list;
                if (handlers.TryGetValue(key, out list))
                {
                    list.Remove(handler);
                }
            }
        }

        private Delegate[] Snapshot<TKey>(Dictionary<TKey, List<Delegate>> handlers, TKey key)
        {
            lock (mLock)
            {
                List<Delegate> list;
                return handlers.TryGetValue(key, out list) ? list.ToArray() : new Delegate[0];
            }
        }
    }
}
