using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// This class is responsible for safe locking in order to support multiple contexts
    /// to work with the same repository branch (repository + all the sub-repositories).
    /// Locks can be acquired while there are other locks held under the pre-condition 
    /// that they do not overlap with other locks. If two locks overlap the second will
    /// be returned as pending until the first has been released.
    /// Composition is done this way instead of single concurrency task factories per repository
    /// because the thread the action executes in is being "blocked" until the TaskCompletionSource
    /// is executed when actions are pending in the queue. This would starve the scheduler and would fail
    /// to work.
    /// </summary>
    internal class RepositoryLocker
    {
        #region Fields

        /// <summary>
        /// All reads and writes of the lock lists run on this single-threaded factory, so the lists
        /// need no further synchronization.
        /// </summary>
        private readonly Connecter.LimitedConcurrencyLevelTaskFactory mTaskFactory;
        private readonly List<RepositoryLock> mActiveLocks;
        private readonly Dictionary<RepositoryLock, TaskCompletionSource<IDisposable>> mPendingLocks;

        #endregion

        #region Constructor

        public RepositoryLocker()
        {
            mActiveLocks = new List<RepositoryLock>();
            mPendingLocks = new Dictionary<RepositoryLock, TaskCompletionSource<IDisposable>>();
            mTaskFactory = new Connecter.LimitedConcurrencyLevelTaskFactory(maxDegreeOfParallelism: 1);
        }

        #endregion

        #region Public Interface

        public Task<IDisposable> AcquireLockAsync(
            IRepository repository,
            bool includeSubRepositories)
        {
            // The caller gets this task at once; it completes later, either directly or when an
            // overlapping lock is released.
            var tcs = new TaskCompletionSource<IDisposable>();

            mTaskFactory.StartNew(() =>
            {
                var lck = new RepositoryLock(
                    repository.DirectoryPath,
                    includeSubRepositories,
                    OnLockReleased);

                // A new lock also waits behind overlapping pending locks, not just active ones, so
                // a later request cannot overtake an earlier one on the same branch.
                if ((mActiveLocks.Count > 0 && mActiveLocks.Any(l => l.OverlapsWith(lck))) ||
                    (mPendingLocks.Count > 0 && mPendingLocks.Keys.Any(l => l.OverlapsWith(lck))))
                {
                    // The completion source stays unset until ProcessNextLock promotes this lock.
                    mPendingLocks.Add(lck, tcs);
                }
                else
                {
                    mActiveLocks.Add(lck);
                    tcs.SetResult(lck);
                }
            });

            return tcs.Task;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called from Dispose on any thread; the removal is posted back to the single-threaded
        /// factory to keep list access serialized.
        /// </summary>
        private void OnLockReleased(RepositoryLock lck)
        {
            mTaskFactory.StartNew(() =>
            {
                mActiveLocks.Remove(lck);
                ProcessNextLock();
            });
        }

        /// <summary>
        /// Every pending entry is examined; each one that overlaps neither an active lock nor an
        /// earlier still-pending lock is promoted.
        /// </summary>
        private void ProcessNextLock()
        {
            if (mPendingLocks.Count == 0)
            {
                return;
            }

            // Dictionary enumeration order is used as the queue order here.
            var skipped = new List<RepositoryLock>();
            foreach (var pending in mPendingLocks.ToList())
            {
                var next = pending.Key;

                if ((mActiveLocks.Count > 0 && mActiveLocks.Any(l => l.OverlapsWith(next))) ||
                    skipped.Any(l => l.OverlapsWith(next)))
                {
                    skipped.Add(next);
                    continue;
                }

                mPendingLocks.Remove(next);
                mActiveLocks.Add(next);
                // Completing the task may run the caller's continuation, so the lock is registered as
                // active before it is handed out.
                pending.Value.SetResult(next);
            }
        }

        #endregion

        #region Locker Class

        private class RepositoryLock : IDisposable
        {
            #region Properties

            public Connecter.IO.DirectoryPath RepositoryPath { get; private set; }
            public bool IncludeSubRepositories { get; private set; }

            #endregion

            #region Fields

            private readonly Action<RepositoryLock> mOnRelease;
            private bool mIsDisposed;

            #endregion

            #region Constructor

            public RepositoryLock(
                Connecter.IO.DirectoryPath repositoryPath,
                bool includeSubRepos,
                Action<RepositoryLock> onRelease)
            {
                RepositoryPath = repositoryPath;
                IncludeSubRepositories = includeSubRepos;
                mOnRelease = onRelease;
            }

            #endregion

            #region Public Interface

            /// <summary>
            /// Equal paths always overlap; nested paths overlap only when at least one lock covers
            /// sub-repositories. For example, a lock on a folder without sub-repositories and one
            /// on its subfolder without sub-repositories can be held together.
            /// </summary>
            public bool OverlapsWith(RepositoryLock other)
            {
                if (RepositoryPath == other.RepositoryPath) {
                    return true;
                };

                return (IncludeSubRepositories || other.IncludeSubRepositories) &&
                    (RepositoryPath.IsSubdirectoryOf(other.RepositoryPath) ||
                     other.RepositoryPath.IsSubdirectoryOf(RepositoryPath));
            }

            #endregion

            #region IDisposable

            public void Dispose()
            {
                // Repeated Dispose calls release the lock only once, so it is never removed or
                // processed twice.
                if (mIsDisposed)
                {
                    return;
                }

                mIsDisposed = true;

                if (mOnRelease != null)
                {
                    mOnRelease(this);
                }
            }

            #endregion
        }

        #endregion
    }
}
