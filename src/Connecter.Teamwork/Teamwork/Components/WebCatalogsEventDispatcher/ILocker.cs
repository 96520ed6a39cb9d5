/*
 * Contract for acquiring a general lock or a preview-images sync lock as IDisposable handles, and
 * for releasing all locks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface ILocker
    {
        Task<IDisposable> AcquireLockAsync(CancellationToken cancellation);

        Task<IDisposable> AcquirePreviewImagesSyncLock(CancellationToken cancellation);

        void ReleaseAllLocks();
    }
}
