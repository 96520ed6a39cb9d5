/*
 * Pairs a granted DbLock with the linked cancellation source used to acquire it, so disposing the
 * entry releases the lock and then disposes the source.
 */
using System.Threading;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class DBLockEntry : System.IDisposable
    {
        public readonly DbLock Lock;
        public readonly CancellationTokenSource LinedTokenSource;

        public DBLockEntry(DbLock lck, CancellationTokenSource linkedTokenSource)
        {
            Lock = lck;
            LinedTokenSource = linkedTokenSource;
        }

        public void Dispose()
        {
            Lock.Dispose();
            LinedTokenSource.Dispose();
        }
    }
}
