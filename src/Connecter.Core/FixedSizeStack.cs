using System;
using System.Collections;
using System.Collections.Generic;
using Connecter;

namespace Connecter
{
    /// <summary>
    /// Bounded stack. Unlike a typical capped history, when full it discards the newest item (the
    /// current top), not the oldest.
    /// </summary>
    public class FixedSizeStack<T> : IEnumerable<T> where T : class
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

    /// <summary>
    /// Adds a new item at the top of the stack. If the number of the items
    /// has reached the defined maximum it first removes the current top item
    /// </summary>
    public void Push(T obj)
    {
      // A maximum of zero or less makes Push a no-op.
      if (mMaxItemsCount <= 0)
        return;

      // For example, with a maximum of 2 holding A then B, pushing C pops B and leaves A, C.
      if (mItems.Count > 0 && mItems.Count == mMaxItemsCount)
      {
        var item = mItems.Pop() as IDisposable;
        if (item != null && mDisposeWhenRemoving)
          item.Dispose();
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

        /// <summary>
        /// Enumerates from the top, so the most recently pushed item comes first.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
