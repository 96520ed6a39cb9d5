/*
 * A bounded LIFO collection over a Stack<T>. When it is full, Push first pops the current top
 * item, optionally disposing it if it implements IDisposable, and then pushes the new one. Peek,
 * Pop and enumeration (top to bottom) delegate to the inner stack.
 */
using System.Collections;
using System.Collections.Generic;

namespace Connecter
{
    public class FixedSizeStack<T> : IEnumerable<T>
        where T : class
    {
        private readonly int mMaxItemsCount;
        private readonly bool mDisposeWhenRemoving;
        private readonly Stack<T> mItems = new Stack<T>();

        public int Count { get { return mItems.Count; } }
        public bool IsEmpty { get { return mItems.Count == 0; } }
        public bool IsNotEmpty { get { return mItems.Count > 0; } }

        public FixedSizeStack(int maxItemsCount, bool disposeWhenRemoving)
        {
            mMaxItemsCount = maxItemsCount;
            mDisposeWhenRemoving = disposeWhenRemoving;
        }

        public void Push(T obj)
        {
            // With a capacity of zero or less, every Push is ignored.
            if (mMaxItemsCount <= 0) { return; }
            // The item evicted is the newest one, not the oldest: with capacity 3 holding A,B,C (C
            // on top), pushing D pops C, leaving A,B,D.
            if (mItems.Count > 0 
                && mItems.Count == mMaxItemsCount)
            {
                var nextObjectInQueue = mItems.Pop();
                var nextObjectInQueueAsDisposable = nextObjectInQueue as System.IDisposable;
                if (nextObjectInQueueAsDisposable != null && mDisposeWhenRemoving)
                { nextObjectInQueueAsDisposable.Dispose(); }
            }
            mItems.Push(obj);
        }

        public T Peek()
        {
            return mItems.Peek();
        }

        public T Pop()
        {
            return mItems.Pop();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }
    }
}
