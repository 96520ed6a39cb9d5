/*
 * Routes event objects to Action<T> handlers registered for the event's exact runtime type. Each
 * handler's target is held only through a weak reference, so registering does not keep a
 * subscriber alive. Registering and unregistering both match a handler by its target instance and
 * method. Dispatch copies the matching entries under the lock and invokes them by reflection
 * outside it. It then removes, under the lock again, entries whose target was collected or that
 * were registered as OneTime.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sybelio.Diagnostics;

#endregion

namespace Connecter {
    public class EventDispatcher {
        #region Constructor

        /// <summary>
        /// Registered handlers; every read and write of this list locks the list itself.
        /// </summary>
        private readonly List<Entry> mEntires;

        public EventDispatcher() {
            mEntires = new List<Entry>();
        }

        #endregion

        #region Public Methods

        public void RegisterHandler<T>(Action<T> handler, EventRegistrationOptions options) {
            lock (mEntires) {
                // A repeat registration of the same target and method is skipped, and the new
                // options it carries are not applied.
                if (!mEntires.Any(e => e.IsEntryFor(handler))) {
                    mEntires.Add(Entry.FromAction(handler, options));
                }
            }
        }

        public void UnregisterHandler<T>(Action<T> handler) {
            lock (mEntires) {
                var entry = mEntires.FirstOrDefault(e => e.IsEntryFor(handler));

                if (entry != null) {
                    mEntires.Remove(entry);
                }
            }
        }

        public void Dispatch(object evnt) {
            Entry[] entries;

            // Only handlers whose T equals the runtime type exactly are chosen, so handlers for a
            // base class or interface of the event never receive it. A null event throws here.
            var eventType = evnt.GetType();

            // Working on a copied array lets handlers register or unregister during dispatch
            // without changing the list being iterated.
            lock (mEntires) {
                entries = mEntires.Where(h => h.EventType == eventType)
                                  .ToArray();
            }

            var deadEntriesList = new List<Entry>();

            foreach (var entry in entries) {
                try {
                    // False means the weak target has been collected, which marks the entry for
                    // removal.
                    var success = entry.Dispatch(evnt);

                    if (!success ||
                        entry.Options.HasFlag(EventRegistrationOptions.OneTime)) {
                        deadEntriesList.Add(entry);
                    }
                }
                catch (Exception ex) {
                    // An exception from a handler is logged and later handlers still run. The
                    // throwing entry is not added to the dead list, so a OneTime handler that
                    // throws stays registered.
                    Log.Error(ex, "Error while executing domain event handler {0}", entry);
                }
            }

            lock (mEntires) {
                if (deadEntriesList.Any()) {
                    mEntires.RemoveRange(deadEntriesList);
                }
            }
        }

        #endregion

        #region Nested Types

        private class Entry {
            public readonly Type EventType;
            public readonly WeakReference TargetReference;
            public readonly MethodInfo MethodInfo;
            public readonly EventRegistrationOptions Options;

            public static Entry FromAction<T>(Action<T> action, EventRegistrationOptions options) {
                // The event type is the single generic argument of the Action<T> delegate type,
                // that is T. A static method has a null Target, so no weak reference is created
                // for it.
                return new Entry(action.GetType().GenericTypeArguments.First(),
                                 action.Target != null ? new WeakReference(action.Target) : null,
                                 action.Method,
                                 options);
            }

            public Entry(Type eventType, WeakReference target, MethodInfo methodInfo, EventRegistrationOptions options) {
                EventType = eventType;
                TargetReference = target;
                MethodInfo = methodInfo;
                Options = options;
            }

            public bool IsEntryFor<T>(Action<T> action) {
                // For a static handler both sides are null and only the method decides. Once an
                // instance target is collected, the stored side becomes null and no longer matches
                // a live instance.
                return ReferenceEquals(TargetReference != null ? TargetReference.Target : null, action.Target) &&
                       MethodInfo == action.Method;
            }

            public bool Dispatch(object evnt) {
                // A null reference means a static method, which needs no target and can always be
                // invoked.
                if (TargetReference == null) {
                    MethodInfo.Invoke(null, new[] {evnt});
                    return true;
                }
                else if (TargetReference.IsAlive) {
                    MethodInfo.Invoke(TargetReference.Target, new[] {evnt});
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        #endregion
    }
}
