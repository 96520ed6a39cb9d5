/*
 * A bounded first-in-first-out collection over a Queue<T>. Once it is full, each new item evicts
 * the oldest one, and the evicted item is disposed if requested and it implements IDisposable.
 * Peek, Dequeue and enumeration pass straight through to the inner queue, so they keep its
 * behavior when the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;

namespace Connecter
{
    public class FixedSizeQueue<T> : IEnumerable<T>
        where T : class
    {
        private readonly int mMaxItemsCount;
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
            // With a capacity of zero or less, every Enqueue is ignored, so the queue stays empty.
            if (mMaxItemsCount <= 0) { return; }
            // Example with capacity 3 holding A,B,C: enqueuing D dequeues A, leaving B,C,D.
            if (mItems.Count > 0 
                && mItems.Count == mMaxItemsCount)
            {
                var nextObjectInQueue = mItems.Dequeue();
                var nextObjectInQueueAsDisposable = nextObjectInQueue as System.IDisposable;
                // Disposal happens only on this eviction path; items taken out through Dequeue are
                // returned undisposed.
                if (nextObjectInQueueAsDisposable != null && mDisposeWhenRemoving) 
                { nextObjectInQueueAsDisposable.Dispose(); }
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
        { return mItems.GetEnumerator(); }
    }
}
