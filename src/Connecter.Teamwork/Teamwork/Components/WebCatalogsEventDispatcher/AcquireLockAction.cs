/*
 * Acquires a named database lock by polling: it asks LocksDbService to grant the lock under one
 * generated id and, once granted, wraps it in a DbLock that keeps it renewed and calls the
 * supplied callback on release. A refused or failed attempt waits
 * LockerSettings.LOCK_RETRY_INTERVAL and tries again until the token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AcquireLockAction
    {
        private readonly LocksDbService mLocksDbService;
        private readonly string mLockType;
        private readonly string mApplicatonGuid;
        private readonly Action<DbLock> mOnLockReleased;
        private readonly CancellationToken mCancellation;

        // =========================================================================================
        // Constructors
        // =========================================================================================
        public AcquireLockAction(LocksDbService locksDbService, string lockType, string applicatonGuid, CancellationToken cancellation, Action<DbLock> onLockReleased)
        {
            mLocksDbService = locksDbService;
            mCancellation = cancellation;
            mLockType = lockType;
            mApplicatonGuid = applicatonGuid;
            mOnLockReleased = onLockReleased;
        }

        // =========================================================================================
        // Functions
        // =========================================================================================
        public async Task<DbLock> ExecuteAsync()
        {
            // One id is created per acquisition and reused on every retry, so the granted lock and
            // the DbLock built from it share that id.
            string uuid = GuidGenerator.NewStringGuid(false);

            // The loop exits only by returning a lock or by an OperationCanceledException from the
            // token checks or the cancellable delay.
            while(true)
            {
                //Cancelled if requested
                mCancellation.ThrowIfCancellationRequested();

                try
                {
                    // A false result or any exception counts as not acquired and falls through to
                    // the delay.
                    if (await mLocksDbService.TryGetLockAsync(uuid, mLockType, mApplicatonGuid).ConfigureAwait(false))
                    {
                        //Cancelled if requested
                        mCancellation.ThrowIfCancellationRequested();
                        return new DbLock(uuid, mLockType, mLocksDbService, mOnLockReleased);
                    }
                }
                catch (Exception){ }

                //Wait and try again
                await Task.Delay(LockerSettings.LOCK_RETRY_INTERVAL, mCancellation).ConfigureAwait(false);
            }
        }
    }
}
