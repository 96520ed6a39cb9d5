/*
 * Reentrant scoped lock: constructing a Lock enters the Monitor of a shared LockContext object,
 * and disposing it exits. The context counts nested holds, so onLockAcquired runs only when the
 * count goes from 0 to 1 and onLockReleased only when it drops back to 0. Construction and
 * disposal must happen on the same thread, because Monitor.Exit requires the owning thread.
 */
using System;

namespace Connecter
{
    public class Lock : IDisposable
    {
        private readonly LockContext mLockData;
        private bool mIsDisposed = false;
        private Action mOnLockReleased;

        private object msLock { get { return mLockData.Lock; } }
        private int msLocksCount { get { return mLockData.LocksCount; } set { mLockData.LocksCount = value; } }

        public Lock(LockContext lockContext)
            : this(lockContext, null, null)
        {
        }

        public Lock(LockContext lockContext, Action onLockAcquired, Action onLockReleased)
        {
            mLockData = lockContext;
            System.Threading.Monitor.Enter(msLock);
            // Exceptions from onLockAcquired are swallowed, so the count is still incremented and
            // the lock stays held until Dispose releases it.
            if (msLocksCount == 0 && onLockAcquired != null)
                try
                {
                    onLockAcquired();
                }
                catch { }
            msLocksCount++;

            mOnLockReleased = onLockReleased;
        }

        public void Dispose()
        {
            if (mIsDisposed)
                return;
            mIsDisposed = true;
            GC.SuppressFinalize(this);
            this.ReleaseLock();
        }

        private void ReleaseLock()
        {
            // Exit sits in finally so the monitor is released even if onLockReleased throws.
            try
            {
                msLocksCount--;
                if (msLocksCount == 0 && mOnLockReleased != null)
                    mOnLockReleased();
            }
            finally
            {
                System.Threading.Monitor.Exit(msLock);
            }
        }
    }

    /// <summary>
    /// State shared by Lock instances: the monitor object and the hold count, which Lock reads and
    /// writes only while holding that monitor.
    /// </summary>
    public class LockContext
    {
        private readonly object mLock;
        public object Lock { get { return mLock; } }
        public string Name { get; private set; }
        public Int32 LocksCount { get; set; }

        public LockContext(string name)
            : this(name, new object())
        {
        }

        public LockContext(string name, object lockObject)
        {
            Name = name;
            mLock = lockObject;
        }
    }
}
