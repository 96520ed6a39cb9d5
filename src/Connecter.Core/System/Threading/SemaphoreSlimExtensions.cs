using System.Threading.Tasks;

namespace System.Threading
{
    /// <summary>
    /// Extension methods for <see cref="SemaphoreSlim"/>.
    /// </summary>
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// Asynchronously waits to enter the <see cref="SemaphoreSlim"/>.
        /// </summary>
        /// <param name="semaphore">The semaphore to wait to enter.</param>
        public static async Task<IDisposable> AcquireSlotAsync(this SemaphoreSlim semaphore)
        {
            // ConfigureAwait(false) keeps the releaser creation off the caller's context, so a UI
            // thread is not needed to finish the wait.
            await semaphore.WaitAsync().ConfigureAwait(false);
            return new SemaphoreSlimReleaser(semaphore);
        }

        /// <summary>
        /// Asynchronously waits to enter the <see cref="SemaphoreSlim"/> while observing a <see cref="CancellationToken"/>.
        /// </summary>
        /// <param name="semaphore">The semaphore to wait to enter.</param>
        /// <param name="cancellation">The cancellation token to observe.</param>
        public static async Task<IDisposable> AcquireSlotAsync(this SemaphoreSlim semaphore,
                                                                CancellationToken cancellation)
        {
            // If the token is canceled, WaitAsync throws and no slot is taken, so there is nothing
            // to release.
            await semaphore.WaitAsync(cancellation).ConfigureAwait(false);
            return new SemaphoreSlimReleaser(semaphore);
        }
    }

    /// <summary>
    /// Ties one semaphore slot to one Dispose call, so a using block returns the slot even on
    /// exceptions.
    /// </summary>
    internal class SemaphoreSlimReleaser : IDisposable
    {
        private bool mIsReleased;
        private readonly SemaphoreSlim mSemaphore;

        public SemaphoreSlimReleaser(SemaphoreSlim semaphore)
        {
            mSemaphore = semaphore;
        }

        public void Dispose()
        {
            // Guard so repeated disposal releases the slot only once; Release past the maximum
            // count would otherwise throw.
            if (mIsReleased)
            {
                return;
            }
            mSemaphore.Release();
            mIsReleased = true;
            GC.SuppressFinalize(this);
        }
    }
}
