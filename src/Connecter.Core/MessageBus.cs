/*
 * Provides one process-wide bus with two channels. Messages go to handlers registered under the
 * same compile-time type argument, and domain events go to handlers registered for the event's
 * exact runtime type. Event handlers are held through weak references to their targets, can be
 * replayed to late subscribers, removed after one delivery or marshalled to the UI thread, while
 * message handlers are held strongly until unregistered. The async variants dispatch on a
 * thread-pool task, and the list variants deliver items one after another within that single task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System;
using Connecter.Messaging;

namespace Connecter
{
	public static class MessageBus
	{
		private static readonly EventDispatcher mEventDispatcher = new EventDispatcher();
		private static readonly MessageDispatcher<IMessage> mMessageDispatcher = new MessageDispatcher<IMessage>();

		public static void RegistedMessageHandler<TMessage>(Action<TMessage> handler) where TMessage : IMessage
		{
			mMessageDispatcher.RegisterHandler(handler);
		}

		public static void UnregistedMessageHandler<TMessage>(Action<TMessage> handler) where TMessage : IMessage
		{
			mMessageDispatcher.UnregisterHandler(handler);
		}

		public static void RegisterEventHandler<TEvent>(Action<TEvent> handler, EventRegistrationOptions options = EventRegistrationOptions.None)
			where TEvent : IDomainEvent
		{
			mEventDispatcher.RegisterHandler(handler, options);
		}

		public static void UnregisterEventHandler<TEvent>(Action<TEvent> handler)
			where TEvent : IDomainEvent
		{
			mEventDispatcher.UnregisterHandler(handler);
		}

		/// <summary>
		/// Routing uses TMessage, not the runtime type, so a message sent through a base-type
		/// variable reaches only handlers registered for that base type.
		/// </summary>
		public static void SendMessage<TMessage>(TMessage message) where TMessage : IMessage
		{
			mMessageDispatcher.Dispatch(message);
		}

		public static Task SendMessageAsync<TMessage>(TMessage message) where TMessage : IMessage
		{
			return Task.Run(() => { mMessageDispatcher.Dispatch(message); });
		}

		public static Task SendMessagesAsync<TMessage>(IEnumerable<TMessage> messages) where TMessage : IMessage
		{
			return Task.Run(() =>
			{
				foreach (var message in messages)
					mMessageDispatcher.Dispatch(message);
			});
		}

		public static void PublishEvent(IDomainEvent domainEvent)
		{
			mEventDispatcher.Dispatch(domainEvent);
		}

		public static Task PublishEventAsync(IDomainEvent domainEvent)
		{
			return Task.Run(() => PublishEvent(domainEvent));
		}

		public static Task PublishEventsAsync(IEnumerable<IDomainEvent> domainEvents)
		{
			return Task.Run(() =>
			{
				foreach (var domainEvent in domainEvents)
					PublishEvent(domainEvent);
			});
		}
	}

	public class EventDispatcher
	{
		private readonly List<Entry> mEntires;
		/// <summary>
		/// Holds the last event published for each runtime type, stored even when no handler was
		/// listening, so ReplayLastEvent can hand it to a subscriber registered later.
		/// </summary>
		private readonly Dictionary<Type, object> mLastEvents = new Dictionary<Type, object>();

		public int EntriesCount => mEntires.Count;

		public EventDispatcher()
		{
			mEntires = new List<Entry>();
		}

		public bool RegisterHandler<T>(Action<T> handler, EventRegistrationOptions options)
		{
			var registered = false;
			Entry entry = null;
			object lastEvent = null;
			lock (mEntires)
			{
				// A handler whose target and method are already registered is not added again; the
				// call returns false and nothing is replayed.
				if (!mEntires.Any(e => e.IsEntryFor(handler)))
				{
					entry = Entry.FromAction(handler, options);
					mEntires.Add(entry);
					registered = true;
					if (options.HasFlag(EventRegistrationOptions.ReplayLastEvent))
						mLastEvents.TryGetValue(entry.EventType, out lastEvent);
				}
			}
			// A late subscriber gets the last event of its type at once, as if it had been there.
			if (lastEvent != null)
				DispatchTo(new[] { entry }, lastEvent);
			return registered;
		}

		public bool UnregisterHandler<T>(Action<T> handler)
		{
			var removed = false;
			lock (mEntires)
			{
				var entry = mEntires.FirstOrDefault(e => e.IsEntryFor(handler));
				if (entry != null)
					removed = mEntires.Remove(entry);
			}

			return removed;
		}

		public void Dispatch(object evnt)
		{
			Entry[] entires = null;
			var eventType = evnt.GetType();
			lock (mEntires)
			{
				// The snapshot is taken under the lock and handlers run after it is released, so
				// handler code never runs while the lock is held.
				entires = mEntires
					.Where(h => h.EventType == eventType).ToArray();
				mLastEvents[eventType] = evnt;
			}

			DispatchTo(entires, evnt);
		}

		private void DispatchTo(Entry[] entires, object evnt)
		{
			var disposeEntries = new List<Entry>();
			foreach (var entry in entires)
			{
				try
				{
					// An entry is pruned when its target has been collected or it is OneTime; an
					// entry whose handler throws is only logged and stays registered.
					if (!entry.Dispatch(evnt) || entry.Options.HasFlag(EventRegistrationOptions.OneTime))
						disposeEntries.Add(entry);
				}
				catch (Exception ex)
				{
					sybelio.Diagnostics.Log.Error(ex, "Error while executing domain event handler {0}", entry);
				}
			}
			// Remove disposable entries
			if (disposeEntries.Any())
			{
				lock (mEntires)
				{
					mEntires.RemoveRange(disposeEntries);
				}
			}
		}

		private class Entry
		{
			public readonly Type EventType;
			public readonly WeakReference TargetReference;
			public readonly MethodInfo MethodInfo;
			public readonly EventRegistrationOptions Options;

			public static Entry FromAction<T>(Action<T> action, EventRegistrationOptions options)
			{
				// Only the delegate's target is held weakly, so an instance handler lives only as
				// long as something else references its target; a static handler has no target and
				// stays until unregistered.
				var targetReference = action.Target != null
						? new WeakReference(action.Target)
						: null;
				// The event type is the T of Action<T>, so a handler registered for an interface
				// or base type never passes Dispatch's exact type comparison.
				return new Entry(action.GetType().GenericTypeArguments.First(), targetReference, action.Method, options);
			}

			public Entry(Type eventType, WeakReference target, MethodInfo methodInfo, EventRegistrationOptions options)
			{
				EventType = eventType;
				TargetReference = target;
				MethodInfo = methodInfo;
				Options = options;
			}

			public bool IsEntryFor<T>(Action<T> action)
			{
				// Static handlers match on method alone, others on target identity plus method; a
				// collected target reads as null and so never matches a live handler.
				if (TargetReference == null) return MethodInfo == action.Method;
				return TargetReference.Target == action.Target && MethodInfo == action.Method;
			}

			public bool Dispatch(object evnt)
			{
				if (TargetReference == null)
				{
					Invoke(null, evnt);
					return true;
				}
				if (TargetReference.IsAlive)
				{
					Invoke(TargetReference.Target, evnt);
					return true;
				}
				return false;
			}

			private void Invoke(object target, object evnt)
			{
				// Off the UI thread the call is queued with BeginInvoke and Dispatch returns at
				// once, so a handler exception is not seen by DispatchTo's catch; on the UI thread
				// it runs inline.
				if (Options.HasFlag(EventRegistrationOptions.ExecuteOnUIThread))
				{
					var dispatcher = Composition.CompositionCore.Get<Services.IDispatcherService>();
					if (!dispatcher.IsApplicationDispatcherThread())
					{
						dispatcher.BeginInvoke(() => MethodInfo.Invoke(target, new[] { evnt }));
						return;
					}
				}
				// Reflection wraps a handler's exception in TargetInvocationException, which is
				// what DispatchTo then logs.
				MethodInfo.Invoke(target, new[] { evnt });
			}
		}
	}
}
