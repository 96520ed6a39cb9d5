/*
 * Keeps up to a fixed number of items in a linked list ordered from least to most recently used.
 * Add appends at the end and, when the list is full, evicts the first item, disposing it if that
 * option is set. Find moves a match to the end, so items found often stay longest.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public class PriorityCache<T>
    {
        private readonly LinkedList<T> mItems;
        /// <summary>
        /// Must be at least 1. With 0, the first Add sees Count == 0 and tries to evict from an
        /// empty list, which throws.
        /// </summary>
        private readonly int mMaxItemsCount;
        private readonly bool mDisposeWhenRemoving;

        public PriorityCache(int maxItemsCount, bool disposeWhenRemoving)
        {
            mItems = new LinkedList<T>();
            mMaxItemsCount = maxItemsCount;
            mDisposeWhenRemoving = disposeWhenRemoving;
        }

        public bool Contains(T item)
        {
            return mItems.Contains(item);
        }

        public T Find(Func<T, bool> predicate)
        {
            foreach (T item in mItems)
            {
                if (predicate(item))
                {
                    // Removing while the foreach is running is allowed here only because the
                    // method returns right away, before the enumerator moves again. Remove takes
                    // the first equal node, which is the one just matched.
                    mItems.Remove(item);
                    mItems.AddLast(item);
                    return item;
                }
            }

            return default(T);
        }

        public void Add(T item)
        {
            // Eviction happens only at exactly the limit. For example, with a limit of 3 and items
            // [a, b, c], adding d evicts a and leaves [b, c, d].
            if (mItems.Count == mMaxItemsCount)
            {
                if (mDisposeWhenRemoving)
                {
                    // Only items that implement IDisposable are disposed. Others are just dropped
                    // from the list.
                    var itemDisposable = mItems.First.Value as IDisposable;
                    if (itemDisposable != null)
                    {
                        itemDisposable.Dispose();
                    }
                }

                mItems.RemoveFirst();
            }

            mItems.AddLast(item);
        }
    }
}
