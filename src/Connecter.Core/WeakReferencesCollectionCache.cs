/*
 * Keeps a list of weak references to items under each key, so items can be grouped and looked up
 * without being kept alive. The first class keys by string with ordinal case-insensitive
 * comparison; the second takes any key type with the default comparer and otherwise behaves the
 * same. Adds append to the key's list, and reads return the live items and drop references to
 * collected ones. The Locking variants wrap a single call in AcquireLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{

    public class WeakReferencesCollectionCache<T> where T : class
    {
        private readonly LockContext mLockContext;
        private volatile bool mIsLocked;
        private readonly Dictionary<string, List<WeakReference>> mItems;

        public WeakReferencesCollectionCache()
        {
            this.mLockContext = new LockContext("WeakReferencesCollectionCache");
            // Ordinal case-insensitive comparison makes "Key" and "KEY" share one list.
            this.mItems = new Dictionary<string, List<WeakReference>>(StringComparer.OrdinalIgnoreCase);
        }

        public IDisposable AcquireLock()
        {
            return new Lock(this.mLockContext, () => this.mIsLocked = true, () => this.mIsLocked = false);
        }

        public void AddItem(string key, T item)
        {
            this.AddItems(key, new[] { item });
        }

        public void AddItems(string key, IEnumerable<T> items)
        {
            List<WeakReference> itemsRef = null;
            // The list is created on first use, even when items is empty. Duplicates are not
            // checked, so an item added twice is returned twice by GetItems.
            if (!this.mItems.TryGetValue(key, out itemsRef))
            {
                itemsRef = new List<WeakReference>();
                this.mItems.Add(key, itemsRef);
            }

            itemsRef.AddRange(items.Select(i => new WeakReference(i)));
        }

        public bool RemoveItem(string key)
        {
            // Drops the whole list for the key; there is no way to remove a single item.
            return this.mItems.Remove(key);
        }

        public IEnumerable<T> GetItems(string key)
        {
            List<WeakReference> itemsRef = null;
            if (this.mItems.TryGetValue(key, out itemsRef))
            {
                // Dead references are collected in a separate list and removed after the loop,
                // because removing from itemsRef while enumerating it would throw
                // InvalidOperationException.
                var oldItems = new List<WeakReference>();
                var result = new List<T>();
            
                foreach (var itemRef in itemsRef)
                {
                    if (itemRef.IsAlive)
                    {
                        result.Add((T)itemRef.Target);
                    }
                    else
                    {
                        oldItems.Add(itemRef);
                    }
                }

                foreach (var item in oldItems)
                {
                    itemsRef.Remove(item);
                }

                // A new list is returned, so callers get a snapshot. A key whose items were all
                // collected keeps an empty list in mItems.
                return result;
            }

            return Enumerable.Empty<T>();
        }

        public void AddItemLocking(string key, T item)
        {
            using (this.AcquireLock())
            {
                this.AddItem(key, item);
            }
        }

        public IEnumerable<T> GetItemsLocking(string key)
        {
            using (this.AcquireLock())
            {
                // GetItems builds its result eagerly, so all items are read before the lock is
                // released on return.
                return this.GetItems(key);
            }
        }
    }

    /// <summary>
    /// Same as the string-keyed cache, except that keys are compared by TKey's default equality
    /// comparer.
    /// </summary>
    public class WeakReferencesCollectionCache<TKey, TItem> where TItem : class
    {
        private readonly LockContext mLockContext;
        private volatile bool mIsLocked;
        private readonly Dictionary<TKey, List<WeakReference>> mItems;

        public WeakReferencesCollectionCache()
        {
            this.mLockContext = new LockContext("WeakReferencesCollectionCache");
            this.mItems = new Dictionary<TKey, List<WeakReference>>();
        }

        public IDisposable AcquireLock()
        {
            return new Lock(this.mLockContext, () => this.mIsLocked = true, () => this.mIsLocked = false);
        }

        public void AddItem(TKey key, TItem item)
        {
            this.AddItems(key, new[] { item });
        }

        public void AddItems(TKey key, IEnumerable<TItem> items)
        {
            List<WeakReference> itemsRef = null;
            if (!this.mItems.TryGetValue(key, out itemsRef))
            {
                itemsRef = new List<WeakReference>();
                this.mItems.Add(key, itemsRef);
            }

            itemsRef.AddRange(items.Select(i => new WeakReference(i)));
        }

        public bool RemoveItem(TKey key)
        {
            return this.mItems.Remove(key);
        }

        public IEnumerable<TItem> GetItems(TKey key)
        {
            List<WeakReference> itemsRef = null;
            if (this.mItems.TryGetValue(key, out itemsRef))
            {
                var oldItems = new List<WeakReference>();
                var result = new List<TItem>();

                foreach (var itemRef in itemsRef)
                {
                    if (itemRef.IsAlive)
                    {
                        result.Add((TItem)itemRef.Target);
                    }
                    else
                    {
                        oldItems.Add(itemRef);
                    }
                }

                foreach (var item in oldItems)
                {
                    itemsRef.Remove(item);
                }

                return result;
            }

            return Enumerable.Empty<TItem>();
        }

        public void AddItemLocking(TKey key, TItem item)
        {
            using (this.AcquireLock())
            {
                this.AddItem(key, item);
            }
        }

        public IEnumerable<TItem> GetItemsLocking(TKey key)
        {
            using (this.AcquireLock())
            {
                // As above, the returned list is complete before the lock is disposed.
                return this.GetItems(key);
            }
        }
    }
}
