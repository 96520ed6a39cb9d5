/*
 * Hands out transactions in request order. Requests are queued on a task factory created with a
 * concurrency level of 1, and admitted so that non-Exclusive transactions can run together while
 * an Exclusive one runs alone. Each Transaction gathers domain events, per-object registered
 * changes, and property change trackers. Commit publishes the events through MessageBus and raises
 * Committed. Disposing a transaction that was never committed reverts the registered and tracked
 * changes and raises RolledBack. Only Dispose reports back to the manager, which removes the
 * transaction from the active list and admits the next queued requests. A transaction that is
 * never disposed therefore holds back later Exclusive requests and, if it is itself Exclusive,
 * every later request.
 */
namespace Connecter.Model {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    using Connecter;
    using Connecter.Model.BusinessObjects;

    using sybelio.Diagnostics;

    #region ITransactionManager -

    /// <summary>
    /// Shared creation policy gives every importer one manager, and with it one queue.
    /// </summary>
    [Export(typeof(ITransactionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TransactionManager : ITransactionManager {
        /// <summary>
        /// The active list and the queue are read and changed only inside tasks started on
        /// mTaskFactory.
        /// </summary>
        private readonly List<ITransaction> mActiveTransactions;
        private readonly Queue<TransactionEntry> mTransactionsQueue;
        private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;


        public TransactionManager() {
            mActiveTransactions = new List<ITransaction>();
            mTransactionsQueue = new Queue<TransactionEntry>();
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        /// <summary>
        /// The returned task completes only when the transaction is admitted, not when it is
        /// queued. For example, with requests non-Exclusive A, Exclusive B, and non-Exclusive C: A
        /// starts at once. B waits for A to be disposed. C waits behind B even though it could run
        /// alongside A.
        /// </summary>
        public Task<ITransaction> StartTransationAsync(TransationType type) {
            var completionSource = new TaskCompletionSource<ITransaction>();
            mTaskFactory.StartNew(() => {
                var transaction = new Transaction(type, OnTransactionFinished);
                var entry = new TransactionEntry(transaction, completionSource);
                mTransactionsQueue.Enqueue(entry);
                ExecuteNextTransaction();
            });
            return completionSource.Task;
        }

        private void ExecuteNextTransaction() {
            // Requests are admitted strictly in FIFO order: any number of non-write transactions
            // may run together, but a write (Exclusive) runs alone.
            while (mTransactionsQueue.Count > 0) {
                var type = mTransactionsQueue.Peek().Transaction.Type;
                // An Exclusive transaction is only admitted when the active list is empty, so if
                // one is active it is the only entry, and checking Last is enough. A queued
                // Exclusive stays at the head until every active transaction has finished.
                if (mActiveTransactions.Count > 0) {
                    if (mActiveTransactions.Last().Type == TransationType.Exclusive) {
                        break;
                    }
                    if (type == TransationType.Exclusive) {
                        return;
                    }
                }
                // Dequeue happens after the checks, so a blocked request keeps its place at the
                // head of the queue.
                var entry = mTransactionsQueue.Dequeue();
                mActiveTransactions.Add(entry.Transaction);
                // SetResult is posted to the default scheduler so the caller's continuation never
                // runs inline on this scheduler thread.
                Task.Run(() => entry.TransactionCompletionSource.SetResult(entry.Transaction));
            }
        }

        /// <summary>
        /// This is called from Transaction.Dispose. The removal and the next admission are
        /// scheduled on mTaskFactory, so they may happen after Dispose has returned.
        /// </summary>
        private void OnTransactionFinished(Transaction transaction) {
            mTaskFactory.StartNew(() => {
                mActiveTransactions.Remove(transaction);
                ExecuteNextTransaction();
            });

        }

        /// <summary>
        /// This pairs a queued transaction with the completion source that the caller's task is
        /// waiting on.
        /// </summary>
        private class TransactionEntry {
            public readonly Transaction Transaction;
            public readonly TaskCompletionSource<ITransaction> TransactionCompletionSource;

            public TransactionEntry(Transaction transaction, TaskCompletionSource<ITransaction> completionSource) {
                Transaction = transaction;
                TransactionCompletionSource = completionSource;
            }
        }

        #region Transaction -

        /// <summary>
        /// Every public mutator and Dispose take mLock, so events, changes and trackers can be
        /// added from several threads.
        /// </summary>
        private class Transaction : ITransaction {
            private readonly object mLock;
            private readonly Action<Transaction> mOnFinished;
            private readonly List<ChangeTracker> mChangeTrackers;
            private readonly List<IDomainEvent> mDomainEvents;
            /// <summary>
            /// This maps each transactional object to the changes registered for it. On rollback
            /// the list is handed back to that object's RevertChanges.
            /// </summary>
            private readonly DictionaryOfList<ITransactionalObject, object> mObjectChangesDictionary;

            private bool mIsDisposed;
            private bool mIsCommited;

            public TransationType Type { get; private set; }


            public event EventHandler Committed;
            public event EventHandler RolledBack;

            #region C & D Tor -

            public Transaction(TransationType type, Action<Transaction> onFinished) {
                Type = type;
                mLock = new object();
                mOnFinished = onFinished;
                mChangeTrackers = new List<ChangeTracker>();
                mDomainEvents = new List<IDomainEvent>();
                mObjectChangesDictionary = new DictionaryOfList<ITransactionalObject, object>(true);
            }

            #endregion


            #region Methods [ITransaction] - 

            /// <summary>
            /// Calling Commit again is a no-op. Events are published in the order they were added.
            /// Once committed, Dispose skips every revert but still releases the transaction to the
            /// manager.
            /// </summary>
            public void Commit() {
                lock (mLock) {
                    if(mIsCommited) {
                        return;
                    }
                    mIsCommited = true;
                    for (int i = 0; i < mDomainEvents.Count; i++) {
                        MessageBus.PublishEvent(mDomainEvents[i]);
                    }
                    RaiseCommitedEvent();
                }
            }
            
            /// <summary>
            /// Duplicates are detected with Contains, which uses Equals, so an event that is
            /// already present is published only once.
            /// </summary>
            public void AddDomainEvent(IDomainEvent evnt) {
                lock (mLock) {
                    if (!mDomainEvents.Contains(evnt)) {
                        mDomainEvents.Add(evnt);
                    }
                }
            }

            public void AddDomainEvents(IEnumerable<IDomainEvent> events) {
                lock (mLock) {
                    foreach (var evnt in events) {
                        if (!mDomainEvents.Contains(evnt)) {
                            mDomainEvents.Add(evnt);
                        }
                    }
                }
            }

            public void RegisterChange(ITransactionalObject obj, object change) {
                lock (mLock) {
                    mObjectChangesDictionary.AddOrUpdate(obj, change);
                }
            }

            public void RegisterChanges(ITransactionalObject obj, IEnumerable<object> changes) {
                lock (mLock) {
                    mObjectChangesDictionary.AddOrUpdate(obj, changes);
                }
            }

            /// <summary>
            /// Only objects that implement INotifyPropertyChanging get a tracker. Other objects are
            /// ignored without error, and a second call for the same instance does nothing.
            /// </summary>
            public void TrackChanges(ITransactionalObject obj) {
                lock (mLock) {
                    if (HasTrackerFor(obj)) {
                        return;
                    }

                    var notifyPropertyChanging = obj as INotifyPropertyChanging;
                    if (notifyPropertyChanging != null) {
                        var tracker = new PropertyTracker(notifyPropertyChanging);
                        AddTracker(tracker);
                    }
                }
            }

            private void TrackCollection(object obj) {
                var list = obj as IList;
                if (list != null && !list.IsFixedSize) {
                    var tracker = new ListTracker(list);
                    AddTracker(tracker);
                }
            }

            /// <summary>
            /// This compares by reference, so two distinct objects that are equal by value each get
            /// their own tracker.
            /// </summary>
            private bool HasTrackerFor(object obj) {
                return mChangeTrackers.Cast<ChangeTracker>().Any(t => ReferenceEquals(t.Object, obj));
            }

            private void AddTracker(ChangeTracker tracker) {
                if (!HasTrackerFor(tracker.Object)) {
                    mChangeTrackers.Add(tracker);
                }
            }

            /// <summary>
            /// The trackers are disposed and dropped, so a later rollback no longer restores
            /// tracked properties. Registered changes are still reverted.
            /// </summary>
            public void StopTrackingChanges() {
                lock (mLock) {
                    foreach (var tracker in mChangeTrackers) {
                        tracker.Dispose();
                    }
                    mChangeTrackers.Clear();
                }
            }
            #endregion

            #region Methods [IDisposable] - 

            /// <summary>
            /// The rollback order is: registered changes, then each tracker, then RolledBack, then
            /// tracker disposal. A tracker that throws is logged and the rest still run. An
            /// exception from a registered object's RevertChanges jumps to the outer catch, so the
            /// remaining reverts and the event are skipped.
            /// </summary>
            public void Dispose() {
                lock (mLock) {
                    if (mIsDisposed) {
                        return;
                    }

                    try {
                        mIsDisposed = true;
                        if (!mIsCommited) {
                            foreach (var item in mObjectChangesDictionary) {
                                item.Key.RevertChanges(item.Value);
                            }
                            foreach (var tracker in mChangeTrackers) {
                                try {
                                    tracker.RevertChanges();
                                } catch (Exception ex) {
                                    Log.Error(ex, "Error while restoring changes to {0}", tracker.Object);
                                }
                            }
                            RaiseRolledBackEvent();
                        }

                        foreach (var tracker in mChangeTrackers) {
                            tracker.Dispose();
                        }
                        mChangeTrackers.Clear();
                    } catch (Exception ex) {
                        Log.Error(ex, "Error while disposing transaction");
                    } finally {
                        // This sits in finally, so the manager is always told the transaction
                        // finished and the next queued requests can be admitted, even after a
                        // failed rollback.
                        mOnFinished(this);
                        mDomainEvents.Clear();
                        mObjectChangesDictionary.Clear();
                    }
                }
            }

            /// <summary>
            /// Handler exceptions are logged and swallowed, so Commit returns normally even if a
            /// subscriber throws.
            /// </summary>
            private void RaiseCommitedEvent() {
                var handler = Committed;
                if (handler != null) {
                    try {
                        handler(this, EventArgs.Empty);
                    } catch(Exception ex) {
                        Log.Error(ex, "Error while raising Commited event");
                    }
                }
            }

            private void RaiseRolledBackEvent() {
                var handler = RolledBack;
                if (handler != null) {
                    try {
                        handler(this, EventArgs.Empty);
                    } catch (Exception ex) {
                        Log.Error(ex, "Error while raising RolledBack event");
                    }
                }
            }

            #endregion

        }

        #endregion
        #region Change tracking -

        /// <summary>
        /// Object identifies the tracked instance for HasTrackerFor. Dispose sets it to null.
        /// </summary>
        private abstract class ChangeTracker {

            public object Object { get; private set; }

            protected ChangeTracker(object obj) {
                Object = obj;
            }


            public abstract void RevertChanges();

            public virtual void Dispose() {
                Object = null;
            }
        }


        #region INotifyPropertyChanging tracking -

        /// <summary>
        /// Records the value each property had before its first change, so that the value can be
        /// written back on rollback.
        /// </summary>
        private class PropertyTracker : ChangeTracker {
            private readonly List<PropertyChange> mPropertyChanges;
            private INotifyPropertyChanging mNotifyPropertyChanging;


            public PropertyTracker(INotifyPropertyChanging notifyPropertyChanging)
                : base(notifyPropertyChanging) {
                mNotifyPropertyChanging = notifyPropertyChanging;
                mNotifyPropertyChanging.PropertyChanging += OnPropertyChangingEventHandler;
                mPropertyChanges = new List<PropertyChange>();
            }

            /// <summary>
            /// This unsubscribes while writing old values, so the setters' own PropertyChanging
            /// events are not recorded. It resubscribes in finally even if a setter throws.
            /// </summary>
            public override void RevertChanges() {
                StopTracking();
                try {
                    foreach (var propertyChange in mPropertyChanges) {
                        propertyChange.RevertChanges(Object);
                    }
                } finally {
                    StartTracking();
                }
            }

            /// <summary>
            /// Removing the handler before adding it keeps the subscription to a single one, even
            /// when StartTracking is called twice.
            /// </summary>
            private void StartTracking() {
                if (mNotifyPropertyChanging != null) {
                    mNotifyPropertyChanging.PropertyChanging -= OnPropertyChangingEventHandler;
                    mNotifyPropertyChanging.PropertyChanging += OnPropertyChangingEventHandler;
                }
            }
            private void StopTracking() {
                if (mNotifyPropertyChanging != null) {
                    mNotifyPropertyChanging.PropertyChanging -= OnPropertyChangingEventHandler;
                }
            }


            private void OnPropertyChangingEventHandler(object sender, PropertyChangingEventArgs e) {
                // Only the first change of each property is kept, so rollback restores the oldest
                // value. For example, Name changed from "a" to "b" to "c" is restored to "a".
                if (mPropertyChanges.Any(c => c.PropertyName == e.PropertyName)) {
                    return;
                }
                var propInfo = sender.GetType().GetProperty(e.PropertyName);
                // Properties that GetProperty does not resolve, or that have no setter or a
                // private setter, are not recorded and so are never restored.
                if (propInfo == null || propInfo.SetMethod == null || propInfo.SetMethod.IsPrivate) {
                    return;
                }
                var value = propInfo.GetValue(sender);
                var change = new PropertyChange(propInfo, value);
                mPropertyChanges.Add(change);
            }

            /// <summary>
            /// This unsubscribes and drops the saved values, so the tracker can no longer revert
            /// anything.
            /// </summary>
            public override void Dispose() {
                base.Dispose();
                StopTracking();
                mNotifyPropertyChanging = null;
                mPropertyChanges.Clear();
            }

            private class PropertyChange {
                private object mValue;
                private PropertyInfo mPropertyInfo;

                public string PropertyName {
                    get { return mPropertyInfo.Name; }
                }

                public PropertyChange(PropertyInfo propertyInfo, object value) {
                    mPropertyInfo = propertyInfo;
                    mValue = value;
                }

                public void RevertChanges(object obj) {
                    mPropertyInfo.SetValue(obj, mValue);
                }
            }
        }

        #endregion
        #region INotifyCollectionChanged tracking -

        /// <summary>
        /// A list that raises no change notifications is copied in full at construction as one
        /// Reset change. A notifying list records each change as it happens.
        /// </summary>
        private class ListTracker : ChangeTracker {
            private readonly List<CollectionChange> mCollectionChanges;
            private IList mList;
            private INotifyCollectionChanged mNotifyCollectionChanged;

            public ListTracker(IList list) 
                : base(list) {
                mList = list;
                mNotifyCollectionChanged = list as INotifyCollectionChanged;
                mCollectionChanges = new List<CollectionChange>();
                if (mNotifyCollectionChanged == null) {
                    var change = new CollectionChange(NotifyCollectionChangedAction.Reset, list.Cast<object>().ToArray());
                    mCollectionChanges.Add(change);
                } else {
                    StartTracking();
                }
            }

            /// <summary>
            /// Recorded changes are replayed in the order they occurred, with notifications turned
            /// off so the replay itself is not recorded.
            /// </summary>
            public override void RevertChanges() {
                StopTracking();
                try {
                    foreach (var collectionChange in mCollectionChanges) {
                        collectionChange.RevertChanges(mList);
                    }
                } finally {
                    StartTracking();
                }
            }

            private void StartTracking() {
                if (mNotifyCollectionChanged != null) {
                    mNotifyCollectionChanged.CollectionChanged -= OnCollectionChangedEventHandler;
                    mNotifyCollectionChanged.CollectionChanged += OnCollectionChangedEventHandler;
                }
            }
            private void StopTracking() {
                if (mNotifyCollectionChanged != null) {
                    mNotifyCollectionChanged.CollectionChanged -= OnCollectionChangedEventHandler;
                }
            }

            public override void Dispose() {
                base.Dispose();
                StopTracking();
                mList = null;
                mNotifyCollectionChanged = null;
                mCollectionChanges.Clear();
            }

            /// <summary>
            /// Add records the new items, and every other action records the old items.
            /// CollectionChange has no case for Replace or Move, so reverting those changes does
            /// nothing.
            /// </summary>
            private void OnCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e) {
                if (e.Action == NotifyCollectionChangedAction.Add) {
                    mCollectionChanges.Add(new CollectionChange(e.Action, e.NewItems.Cast<object>()));
                } else {
                    mCollectionChanges.Add(new CollectionChange(e.Action, e.OldItems.Cast<object>()));
                }
            }

            private class CollectionChange {
                private object[] Items;
                private NotifyCollectionChangedAction Action;

                public CollectionChange(NotifyCollectionChangedAction action, IEnumerable<object> items) {
                    Action = action;
                    Items = items.ToArray();
                }

                /// <summary>
                /// For Add, each added item is removed, taking its first equal occurrence. For
                /// Remove, each item is appended at the end, not at its old index, so [a,c] after
                /// removing b becomes [a,c,b]. For Reset, the list is cleared and refilled from the
                /// snapshot.
                /// </summary>
                public void RevertChanges(IList list) {
                    switch (Action) {
                        case NotifyCollectionChangedAction.Add:
                            foreach (var item in Items) {
                                list.Remove(item);
                            }
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            foreach (var item in Items) {
                                list.Add(item);
                            }
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            list.Clear();
                            foreach (var item in Items) {
                                list.Add(item);
                            }
                            break;
                    }
                }
            }
        }

        #endregion
        #endregion
    }

    #endregion
}
