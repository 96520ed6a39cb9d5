/*
 * Bounded first-in-first-out queue of references. When full, Enqueue drops the oldest item before
 * adding and can dispose it. With a cap of 2, enqueuing A, B and C leaves B and C. A cap of zero
 * or less makes Enqueue ignore every item. Peek and Dequeue on an empty queue throw
 * InvalidOperationException from Queue<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Connecter
{
    public class FixedSizeQueue<T> : IEnumerable<T> where T : class
    {
        private readonly int mMaxItemsCount;
        /// <summary>
        /// Applies only to items evicted by Enqueue; items returned by Dequeue are left to the
        /// caller.
        /// </summary>
        private readonly bool mDisposeWhenRemoving;
        private readonly Queue<T> mItems = new Queue<T>();

        public int Count { get { return mItems.Count; } }
        public bool IsEmpty { get { return mItems.Count == 0; } }
        public bool IsNotEmpty { get { return mItems.Count > 0; } }

    public FixedSizeQueue(int maxItemsCount, bool disposeWhenRemoving)
    {
      mMaxItemsCount = maxItemsCount;
      mDisposeWhenRemoving = disposeWhenRemoving;
    }

    public void Enqueue(T obj)
    {
      if (mMaxItemsCount <= 0)
        return;

      if (mItems.Count > 0 && mItems.Count == mMaxItemsCount)
      {
        // The evicted item is disposed only if it implements IDisposable and the flag is set; a
        // null item fails the cast and is skipped.
        var item = mItems.Dequeue() as IDisposable;
        if (item != null && mDisposeWhenRemoving)
          item.Dispose();
      }

      mItems.Enqueue(obj);
    }

    public T Peek()
    {
      return mItems.Peek();
    }

    public T Dequeue()
    {
      return mItems.Dequeue();
    }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
