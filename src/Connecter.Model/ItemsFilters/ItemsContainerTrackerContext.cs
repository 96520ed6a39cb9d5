/*
 * Carries one tracker cycle's inputs from the triggering change to the processing and update
 * callbacks, and carries the processing callback's outcome back through Result and CancelUpdate.
 * Each factory fills one shape: a collection change with Action and Items, an item-changing or
 * item-changed event with the matching args, or a bare context with neither. Members that a shape
 * does not use stay null or empty.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Connecter.Model.ItemsFilters
{
    internal class ItemsContainerTrackerContext<T>
    {
        /// <summary>
        /// Set by the processing callback to stop the tracker from dispatching the update callback;
        /// it starts as false.
        /// </summary>
        public bool CancelUpdate { get; set; }
        /// <summary>
        /// Gets the action of the update cycle
        /// <summary>
        public NotifyCollectionChangedAction? Action { get; private set; }

        /// <summary>
        /// Gets the items of the update cycle
        /// <summary>
        public IEnumerable<IBaseItem> Items { get; private set; }

        /// <summary>
        /// Gets the items of an ItemsChanging event
        /// <summary>
        public ObjectChangeEventArgs<IBaseItem> ItemsChangingEventArgs { get; private set; }

        /// <summary>
        /// Gets the items of an ItemsChanged event
        /// <summary>
        public ObjectChangeEventArgs<IBaseItem> ItemsChangedEventArgs   { get; private set; }

        /// <summary>
        /// Gets the cancellation token
        /// <summary>
        public CancellationToken       CancellationToken { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the process has been forced
        /// </summary>
        public bool IsProcessingForced { get; private set; }
       
        /// <summary>
        /// Written by the processing callback and read by the update callback, since the tracker
        /// passes the same instance to both.
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// The tracker's State, copied when the context is created.
        /// </summary>
        public object State { get; private set; }

        /// <summary>
        /// Action is null, Items is empty, and only ItemsChangingEventArgs is set.
        /// </summary>
        public static ItemsContainerTrackerContext<T> ForItemChangingEvent(object state, ObjectChangeEventArgs<IBaseItem> e, CancellationToken cancellation)
        {
            return new ItemsContainerTrackerContext<T>(state, null, Enumerable.Empty<IBaseItem>(), e, null, cancellation, false);
        }

        /// <summary>
        /// Same shape as ForItemChangingEvent, except that only ItemsChangedEventArgs is set.
        /// </summary>
        public static ItemsContainerTrackerContext<T> ForItemChangedEvent(object state, ObjectChangeEventArgs<IBaseItem> e, CancellationToken cancellation)
        {
            return new ItemsContainerTrackerContext<T>(state, null, Enumerable.Empty<IBaseItem>(), null, e, cancellation, false);
        }

        /// <summary>
        /// Has neither an action nor event args; the tracker uses it for caller-supplied actions.
        /// </summary>
        public static ItemsContainerTrackerContext<T> Create(object state, CancellationToken cancellation)
        {
            return new ItemsContainerTrackerContext<T>(state, null, Enumerable.Empty<IBaseItem>(), null, null, cancellation, false);
        }

        /// <summary>
        /// isProcessingForced defaults to false; within the tracker, only the initial pass over
        /// existing items sets it.
        /// </summary>
        public static ItemsContainerTrackerContext<T> Create(object state, NotifyCollectionChangedAction action, IEnumerable<IBaseItem> items, CancellationToken cancellation, bool isProcessingForced = false)
        {
            return new ItemsContainerTrackerContext<T>(state, action, items, null, null, cancellation, isProcessingForced);
        }

        private ItemsContainerTrackerContext(object state, NotifyCollectionChangedAction? action, IEnumerable<IBaseItem> items, ObjectChangeEventArgs<IBaseItem> itemsChangingEventArgs, ObjectChangeEventArgs<IBaseItem> itemsChangedEventArgs, CancellationToken cancellation, bool isProcessingForced)
        {
            State = state;
            Action = action;
            // Stores the reference as given; the tracker passes arrays or Enumerable.Empty.
            Items = items;
            ItemsChangingEventArgs = itemsChangingEventArgs;
            ItemsChangedEventArgs = itemsChangedEventArgs;
            CancelUpdate = false;
            CancellationToken = cancellation;
            IsProcessingForced = isProcessingForced;
        }
    }
}
