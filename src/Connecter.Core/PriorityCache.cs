/*
 * Bounded cache kept in order from least to most recently used. Find moves the matching item to
 * the end, and Add evicts from the front once the cap is reached, optionally disposing the evicted
 * item. Contains does not change the order. With a cap of 2, adding A and B, finding A, then
 * adding C evicts B.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public class PriorityCache<T>
    {
        private readonly LinkedList<T> mItems;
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
                // The list is changed inside the foreach but the method returns at once, so
                // enumeration never resumes over the changed list. Remove takes the first equal
                // node, which is the one just matched. With no match, default(T) is returned.
                if (predicate(item))
                {
                    mItems.Remove(item);
                    mItems.AddLast(item);
                    return item;
                }
            }

            return default(T);
        }

        public void Add(T item)
        {
            // Add does not check for an equal item already present, so the same item can take two
            // slots; at the cap the front node, least recently added or found, goes first.
            if (mItems.Count == mMaxItemsCount)
            {
                if (mDisposeWhenRemoving && mItems.First.Value is IDisposable)
                {
                    ((IDisposable)mItems.First.Value).Dispose();
                }
                mItems.RemoveFirst();
            }
            mItems.AddLast(item);
        }
    }
}
