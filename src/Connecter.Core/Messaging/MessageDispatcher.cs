/*
 * Maps each message type to an array of handler delegates, kept in an immutable dictionary that is
 * replaced as a whole on every change. Register and unregister are serialized by a lock and
 * publish a new dictionary, while Dispatch reads the current one without locking, so a dispatch in
 * progress keeps the snapshot it started with.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Messaging
{
	public class MessageDispatcher<TMessageBase>
	{
		private readonly object mLock = new object();
		private ImmutableDictionary<Type, Delegate[]> mHandlers;

		public MessageDispatcher()
		{
			mHandlers = ImmutableDictionary<Type, Delegate[]>.Empty;
		}

		public void Dispatch<TMessage>(TMessage message) where TMessage : TMessageBase
		{
			var current = mHandlers;
			Delegate[] handlers;
			// Lookup uses TMessage, matching the type that handlers are stored under when
			// registered.
			if (current.TryGetValue(typeof(TMessage), out handlers))
			{
				foreach (var handler in handlers)
				{
					try
					{
						((Action<TMessage>)handler)(message);
					}
					catch (Exception ex)
					{
						sybelio.Diagnostics.Log.Error(ex, "Error while dispatching message to handler");
					}
				}
			}
		}

		/// <summary>
		/// Duplicates are not checked, so registering the same delegate twice makes it run twice
		/// per message.
		/// </summary>
		public void RegisterHandler<TMessage>(Action<TMessage> handler) where TMessage : TMessageBase
		{
			lock (mLock)
			{
				var type = typeof(TMessage);
				var handlerList = new List<Delegate>();
				Delegate[] handlers = null;
				if (mHandlers.TryGetValue(type, out handlers))
				{
					handlerList.AddRange(handlers);
				}
				handlerList.Add(handler);
				var newBuilder = mHandlers.Remove(type);
				newBuilder = newBuilder.Add(type, handlerList.ToArray());
				mHandlers = newBuilder;
			}
		}

		public void UnregisterHandler<TMessage>(Action<TMessage> handler) where TMessage : TMessageBase
		{
			lock (mLock)
			{
				var type = typeof(TMessage);
				Delegate[] handlers = null;
				if (!mHandlers.TryGetValue(type, out handlers))
				{
					return;
				}
				if (!handlers.Contains(handler))
				{
					return;
				}
				var newBuilder = mHandlers.Remove(type);
				var handlerList = handlers.ToList();
				// Delegate equality (same target and method) decides the match, and only the first
				// copy is removed; a type left with no handlers loses its key.
				handlerList.Remove(handler);
				if (handlerList.Count > 0)
					newBuilder = newBuilder.Add(type, handlerList.ToArray());
				mHandlers = newBuilder;
			}
		}
	}
}
