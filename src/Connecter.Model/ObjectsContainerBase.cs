/*
 * Keeps a collection of items behind a ReaderWriterLockSlim. The public Add, Remove and Clear
 * methods each run inside a write lock; Count and enumeration run under a read lock. Items are
 * stored in a private ObservableCollectionEx subclass, which calls the virtual hooks around every
 * insert and after every removal. That collection's CollectionChanged is re-raised with the
 * container as sender. An enumerator keeps its read lock until it is disposed, so writers on other
 * threads wait while a foreach is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using sybelio.Collections;

namespace Connecter.Model {
public abstract class ObjectsContainerBase<T> : IEnumerable<T>, INotifyCollectionChanged {
    #region Events
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    #endregion
    #region Attributes
    public int Count {
        get {
            return DoRead(() => mObjects.Count);
        }
    }
    #endregion
    #region Construction
    public ObjectsContainerBase() {
        // Recursion support is required because subclasses call Add or AddRange from inside their
        // own DoWrite, and CollectionChanged handlers may read the container while the write lock
        // is held. Without it, ReaderWriterLockSlim throws a LockRecursionException on the nested
        // entry.
        mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        mObjects = new ObjectsCollection<T>(OnBeforeObjectAdded, OnObjectAdded, OnObjectRemoved);
        // The event is raised from inside DoWrite. Handlers therefore run on the writing thread
        // while the write lock is still held.
        mObjects.CollectionChanged += OnObjectsCollectionChangedEventHandler;
    }
    #endregion
    #region Add
    public void Add(T obj) {
        DoWrite(() => mObjects.Add(obj));
    }

    public void AddRange(IEnumerable<T> objects) {
        DoWrite(() => mObjects.AddRange(objects));
    }
    #endregion
    #region Remove
    public void Remove(T obj) {
        DoWrite(() => mObjects.Remove(obj));
    }

    public void RemoveRange(IEnumerable<T> objects) {
        DoWrite(() => mObjects.RemoveRange(objects));
    }
    #endregion
    public void AddRemoveRange(IEnumerable<T> itemsToAdd, IEnumerable<T> itemsToRemove) {
        DoWrite(() => mObjects.AddRemoveRange(itemsToAdd, itemsToRemove));
    }

    public void Clear() {
        DoWrite(() => {
            // The hook runs under the write lock, before the items are removed, so an override can
            // still see every item.
            OnBeforeClearObjects();
            mObjects.Clear();
        });
    }

    public IEnumerator<T> GetEnumerator() {
        // The read lock is taken in the enumerator's constructor and released only in Dispose.
        // foreach disposes it, but an enumerator that is never disposed blocks all writers.
        // Because the lock is thread-affine, Dispose must also run on the thread that created the
        // enumerator.
        return new ThreadSafeEnumerator<T>(mLock, mObjects);
    }

    protected virtual void OnBeforeObjectAdded(T obj) {}
    protected virtual void OnObjectAdded(T obj) {}
    protected virtual void OnObjectRemoved(T obj) {}

    protected virtual void OnBeforeClearObjects() {}

    /// <summary>
    /// The finally block releases the lock even when the action throws, and the exception still
    /// reaches the caller.
    /// </summary>
    protected void DoWrite(Action action) {
        mLock.EnterWriteLock();
        try {
            action();
        } finally {
            mLock.ExitWriteLock();
        }
    }

    protected TResult DoRead<TResult>(Func<TResult> func) {
        mLock.EnterReadLock();
        try {
            return func();
        } finally {
            mLock.ExitReadLock();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
    private void OnObjectsCollectionChangedEventHandler(Object sender, NotifyCollectionChangedEventArgs e) {
        CollectionChanged?.Invoke(this, e);
    }
    private class ObjectsCollection<TItem> : ObservableCollectionEx<TItem> {
        public ObjectsCollection(Action<TItem> onBeforeItemInserted, Action<TItem> onItemInserted, Action<TItem> onItemRemoved) {
            mOnBeforeItemInserted = onBeforeItemInserted;
            mOnItemInserted = onItemInserted;
            mOnItemRemoved = onItemRemoved;
        }

        /// <summary>
        /// If the before-hook throws, the item is never inserted and the after-hook is skipped.
        /// </summary>
        protected override void InsertItem(Int32 index, TItem item) {
            mOnBeforeItemInserted(item);
            base.InsertItem(index, item);
            mOnItemInserted(item);
        }

        protected override void RemoveItem(Int32 index) {
            var item = this[index];
            base.RemoveItem(index);
            mOnItemRemoved(item);
        }

        /// <summary>
        /// Items.Add writes straight to the inner list and does not go through InsertItem, so the
        /// hooks are called here explicitly, once per item.
        /// </summary>
        protected override void AddRangeCore(IEnumerable<TItem> addedItems) {
            foreach(var item in addedItems) {
                mOnBeforeItemInserted(item);
                Items.Add(item);
                mOnItemInserted(item);
            }
        }

        /// <summary>
        /// Items that are not found are skipped and left out of the returned list. Each pass
        /// removes only the first match: removing [a] from [a, a] leaves one a.
        /// </summary>
        protected override IList RemoveRangeCore(IEnumerable<TItem> removedItems) {
            var removed = new ArrayList();

            foreach(var item in removedItems) {
                var i = IndexOf(item);

                if(i >= 0) {
                    removed.Add(item);
                    Items.RemoveAt(i);
                    mOnItemRemoved(item);
                }
            }

            return removed;
        }

        private Action<TItem> mOnBeforeItemInserted;
        private Action<TItem> mOnItemInserted;
        private Action<TItem> mOnItemRemoved;
    }

    private class ThreadSafeEnumerator<TItem> : IEnumerator<TItem> {
        public ThreadSafeEnumerator(ReaderWriterLockSlim lck, IEnumerable<TItem> collection) {
            mLock = lck;
            // The lock is taken before GetEnumerator is called, so no writer can change the
            // collection between the two.
            mLock.EnterReadLock();
            mEnumerator = collection.GetEnumerator();
        }

        public Boolean MoveNext() {
            return mEnumerator.MoveNext();
        }

        public void Reset() {
            mEnumerator.Reset();
        }

        /// <summary>
        /// Each enumerator takes exactly one read lock. Disposing it a second time makes
        /// ExitReadLock throw a SynchronizationLockException.
        /// </summary>
        public void Dispose() {
            mLock.ExitReadLock();
        }

        Object IEnumerator.Current {
            get {
                return Current;
            }
        }

        public TItem Current {
            get {
                return mEnumerator.Current;
            }
        }

        private readonly ReaderWriterLockSlim mLock;
        private readonly IEnumerator<TItem> mEnumerator;
    }

    private readonly ReaderWriterLockSlim mLock;

    protected readonly ObservableCollectionEx<T> mObjects;
}
}
