/*
 * Extension methods that run a delegate while holding a ReaderWriterLockSlim in read, write or
 * upgradeable-read mode. The mode is exited in finally, so the lock is released even when the
 * delegate throws, and the Func overloads return the delegate's result.
 */
using System;
using System.Threading;

namespace Connecter
{
    public static class ReaderWriterLockSlimExtensions
    {
        public static void DoWrite(this ReaderWriterLockSlim lck, Action write)
        {
            // Enter sits outside try, so if it throws, for example on a recursive attempt under
            // the default no-recursion policy, nothing tries to exit a lock that was never taken.
            lck.EnterWriteLock();
            try
            {
                write();
            }
            finally
            {
                lck.ExitWriteLock();
            }
        }

        public static void DoRead(this ReaderWriterLockSlim lck, Action read)
        {
            lck.EnterReadLock();
            try
            {
                read();
            }
            finally
            {
                lck.ExitReadLock();
            }
        }


        public static T DoWrite<T>(this ReaderWriterLockSlim lck, Func<T> write)
        {
            lck.EnterWriteLock();
            try
            {
                return write();
            }
            finally
            {
                lck.ExitWriteLock();
            }
        }

        public static T DoRead<T>(this ReaderWriterLockSlim lck, Func<T> read)
        {
            lck.EnterReadLock();
            try
            {
                return read();
            }
            finally
            {
                lck.ExitReadLock();
            }
        }

        /// <summary>
        /// Only one thread may hold upgradeable read at a time, alongside ordinary readers. The
        /// delegate may call EnterWriteLock to upgrade, but it must exit write mode itself before
        /// returning, because only the upgradeable mode is exited here.
        /// </summary>
        public static T DoUpgradeableRead<T>(this ReaderWriterLockSlim lck, Func<T> read)
        {
            lck.EnterUpgradeableReadLock();
            try
            {
                return read();
            }
            finally
            {
                lck.ExitUpgradeableReadLock();
            }
        }

        public static void DoUpgradeableRead(this ReaderWriterLockSlim lck, Action read)
        {
            lck.EnterUpgradeableReadLock();
            try
            {
                read();
            }
            finally
            {
                lck.ExitUpgradeableReadLock();
            }
        }
    }
}
