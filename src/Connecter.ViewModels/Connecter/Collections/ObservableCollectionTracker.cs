/*
 * Forwards change notifications from an observed collection to add, remove and reset callbacks,
 * running them on the dispatcher rather than on the thread that raised the event. The constructor
 * subscribes. Each raised event raises a pending count and queues work with BeginInvoke. That work
 * routes the event by its action and then lowers the count in a finally block. Dispose
 * unsubscribes and sets a flag that queued work checks, so events queued earlier but run after
 * disposal reach no callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Collections
{
    public sealed class ObservableCollectionTracker<T> : IDisposable
    {
        private bool mIsDisposed;
        private IDispatcherService mDispatcher;

        private INotifyCollectionChanged mInputCollection;
        private Action<IEnumerable<T>> mWhenItemIsAdded;
        private Action<IEnumerable<T>> mWhenItemIsRemoved;
        private Action mOnReset;
        /// <summary>
        /// Counts change events queued on the dispatcher whose work has not finished yet; it
        /// returns to zero once the queue drains, including after disposal.
        /// </summary>
        private volatile int mActiveHandlersCount;

        #region Properties

        public int ActiveHandlersCount { get { return mActiveHandlersCount; } }

        #endregion // Properties

        #region Constructor

        public ObservableCollectionTracker(IDispatcherService dispatcher, INotifyCollectionChanged input, Action<IEnumerable<T>> whenItemIsAdded, Action<IEnumerable<T>> whenItemIsRemoved, Action onReset)
        {
            mDispatcher = dispatcher;

            mInputCollection = input;
            mWhenItemIsAdded = whenItemIsAdded;
            mWhenItemIsRemoved = whenItemIsRemoved;
            mOnReset = onReset;

            // The subscription lasts until Dispose removes it; input must be non-null here.
            mInputCollection.CollectionChanged += OnInputCollectionChanged;
        }
        #endregion // Constructor

        #region Event handlers

        private void OnInputCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised on the thread that raised the event, before queuing, so the count also covers
            // the time the work waits in the dispatcher queue.
            mActiveHandlersCount++;

            mDispatcher.BeginInvoke(
                () =>
                {
                    try
                    {
                        // The flag is read when the queued work runs, not when the event was
                        // raised, so an event raised before Dispose but run after it does nothing;
                        // the finally block still lowers the count.
                        if (!mIsDisposed) this.OnInputCollectionChanged(e);
                    }
                    finally
                    {
                        mActiveHandlersCount--;
                    }
                });
        }

        /// <summary>
        /// Example: an Add of two items calls the added callback once with both items cast to T.
        /// Move and Replace reach the logged error branch and no callback runs. Cast&lt;T&gt; is
        /// lazy, so an item of the wrong type throws only when the callback enumerates it.
        /// </summary>
        private void OnInputCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                mWhenItemIsAdded(e.NewItems.Cast<T>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                mWhenItemIsRemoved(e.OldItems.Cast<T>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                mOnReset();
            }
            else
            {
                Log.Error("Change action is not supported {0}", e.Action);
            }
        }

        #endregion // Event handlers

        #region IDispose

        public void Dispose()
        {
            this.OnDispose();
        }

        private void OnDispose()
        {
            // A repeated Dispose call returns here without touching the already cleared fields.
            if (mIsDisposed) return;

            // Set first so that any queued work running from now on skips the callbacks cleared
            // below.
            mIsDisposed = true;

            mInputCollection.CollectionChanged -= OnInputCollectionChanged;
            mInputCollection = null;

            mWhenItemIsAdded = null;
            mWhenItemIsRemoved = null;
        }

        #endregion // IDispose
    }
}
