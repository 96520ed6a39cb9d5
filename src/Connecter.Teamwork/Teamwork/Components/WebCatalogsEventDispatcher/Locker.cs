/*
 * Hands out database locks of two fixed types for one application id and tracks each granted lock
 * so all can be released together. Each acquire links the caller's token with a Locker-wide token,
 * polls through AcquireLockAction, and records the DbLock with its token source. A disposed DbLock
 * removes its own entry through OnLockReleased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class Locker : ILocker
    {
        private readonly LocksDbService mLocksDbService;
        private readonly List<DBLockEntry> mActiveLocks;
        private readonly CancellationToken mCancellation;
        /// <summary>
        /// Cancelled only by ReleaseAllLocks, which also stops any acquisition still polling.
        /// </summary>
        private readonly CancellationTokenSource mTokenSource;
        private readonly string mApplicatonGuid;

        public Locker(string applicationGuid, IHostedWorkspaceDbConnectionFactory connectionFactory, IHostedTeamworkWorkspace workspace)
        {
            mApplicatonGuid = applicationGuid;
            mLocksDbService = new LocksDbService(connectionFactory, workspace);
            mActiveLocks = new List<DBLockEntry>();
            mTokenSource = new CancellationTokenSource();
            mCancellation = mTokenSource.Token;
        }


        public Task<IDisposable> AcquireLockAsync(CancellationToken cancellation)
        {
            return AcquireLockAsync("WebCatalogsEventsDispatch", cancellation);
        }

        public Task<IDisposable> AcquirePreviewImagesSyncLock(CancellationToken cancellation)
        {
            return AcquireLockAsync("AssetPreviewImagesSync", cancellation);
        }

        public void ReleaseAllLocks()
        {
            mTokenSource.Cancel();

            if (mActiveLocks.Any())
            {
                lock (mActiveLocks)
                {
                    // Iterates a copy because each Dispose calls back into OnLockReleased, which
                    // removes the entry from this list; Monitor locks are re-entrant, so that
                    // callback on the same thread does not deadlock.
                    foreach (var lck in mActiveLocks.ToArray())
                    {
                        lck.Dispose();
                    }
                }
            }
        }

        private async Task<IDisposable> AcquireLockAsync(string lockType, CancellationToken cancellation)
        {
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(mCancellation, cancellation);
            var aquireLockAction = new AcquireLockAction(mLocksDbService, lockType, mApplicatonGuid, linkedTokenSource.Token, OnLockReleased);
            var dbLock = await aquireLockAction.ExecuteAsync().ConfigureAwait(false);

            lock (mActiveLocks)
            {
                mActiveLocks.Add(new DBLockEntry(dbLock, linkedTokenSource));
            }
            // The caller gets the DbLock itself; disposing it releases the lock and removes this
            // entry.
            return dbLock;
        }

        private void OnLockReleased(DbLock lck)
        {
            lock (mActiveLocks)
            {
                // Matched by reference, so only the entry wrapping this exact DbLock is removed;
                // an unknown lock is ignored.
                var lockEntry = mActiveLocks.FirstOrDefault(e => object.ReferenceEquals(e.Lock, lck));
                if (lockEntry != null)
                {
                    mActiveLocks.Remove(lockEntry);
                }
            }
        }
    }
}
