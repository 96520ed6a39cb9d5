/*
 * Acquires a lock asynchronously, optionally with cancellation, and returns an IDisposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Threading
{
    public interface IAsyncLock
    {
        Task<IDisposable> AcquireLockAsync();
        Task<IDisposable> AcquireLockAsync(CancellationToken cancellation);
    }
}
