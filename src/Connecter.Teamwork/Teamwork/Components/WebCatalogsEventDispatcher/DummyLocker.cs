/*
 * Implements ILocker with no real locking: both acquire methods finish at once with a no-op
 * handle, so any number of callers can hold a lock at the same time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    class DummyLocker : ILocker
    {
        public Task<IDisposable> AcquireLockAsync(
            CancellationToken cancellation)
        {
            return Task.FromResult((IDisposable) new DummyLock());
        }

        public Task<IDisposable> AcquirePreviewImagesSyncLock(
            CancellationToken cancellation)
        {
            return Task.FromResult((IDisposable) new DummyLock());
        }

        /// <summary>
        /// There is no state to clear, because no locks are ever tracked.
        /// </summary>
        public void ReleaseAllLocks() {}
    }
}
