using System;
using System.Threading;
using Connecter.Components.AutoAssignPreviews;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The previews match progress in the auto-assign window.
    /// </summary>
    internal class PreviewsMatchProgress : IPreviewsMatchProgress
    {
        private bool mIsDisposed;
        /// <summary>
        /// This lock serializes pause, continue and dispose so that IsPaused and the event state
        /// never drift apart.
        /// </summary>
        private readonly object mLock = new object();
        private readonly ManualResetEventSlim mEvent;
        private readonly IProgress<IItemsPreviewsMatch> mProgress;
        private readonly CancellationTokenSource mTokenSource;

        /// <summary>
        /// The token that signals that the progress has been cancelled.
        /// </summary>
        public CancellationToken CancellationToken { get { return mTokenSource.Token; } }

        /// <summary>
        /// True if the progress has been paused; otherwise false.
        /// </summary>
        public bool IsPaused { get; private set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="progressHandler">The handler for the progress.</param>
        public PreviewsMatchProgress(Action<IItemsPreviewsMatch> progressHandler)
        {
            mTokenSource = new CancellationTokenSource();
            mProgress = new Progress<IItemsPreviewsMatch>(progressHandler);
            // The event starts signaled, so workers run until Pause resets it.
            mEvent = new ManualResetEventSlim(true);
        }

        /// <summary>
        /// Attempts to pause the progress.
        /// </summary>
        /// <returns>True if the progress was paused successfully; otherwise false.</returns>
        public bool Pause()
        {
            lock (mLock)
            {
                if (IsPaused || mIsDisposed)
                    return false;

                try
                {
                    mEvent.Reset();
                    IsPaused = true;
                    return true;
                }
                catch (Exception ex)
                {
                    // If Reset throws, the state falls through to not paused, so Pause reports
                    // failure and workers keep running.
                    Log.Error(ex, "Error while trying to pause the auto-assign previews");
                }

                IsPaused = false;
                return false;
            }
        }

        /// <summary>
        /// Checks if a pause operation has been invoked; If that is the case it will wait until the pause has been removed
        /// </summary>
        public void PauseIfRequested()
        {
            // This local shadows the field. The event and the token are captured under the lock,
            // but the wait happens outside it so that Continue and Dispose can still take the
            // lock.
            ManualResetEventSlim mEvent;
            CancellationToken token;

            lock (mLock)
            {
                if (mIsDisposed)
                    return;

                mEvent = this.mEvent;
                token = mTokenSource.Token;
            }

            // This blocks while paused and throws OperationCanceledException if Cancel is called
            // during the wait.
            mEvent.Wait(token);
        }

        /// <summary>
        /// Continues the progress after a pause has been invoked. If the progress is not currently paused this method will do nothing.
        /// </summary>
        public void Continue()
        {
            lock (mLock)
            {
                if (!IsPaused || mIsDisposed)
                    return;

                ReleaseLock();
                IsPaused = false;
            }
        }

        /// <summary>
        /// Reports a match of items and previews.
        /// </summary>
        /// <param name="match">The match to report.</param>
        public void Report(IItemsPreviewsMatch match)
        {
            mProgress.Report(match);
        }

        /// <summary>
        /// Cancels the progress.
        /// </summary>
        public void Cancel()
        {
            // Cancel does not take the lock and works even after Dispose, which never disposes the
            // token source or the event.
            mTokenSource.Cancel();
        }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            lock (mLock)
            {
                if (mIsDisposed)
                    return;

                // The instance is marked disposed before the event is set, so any later Pause is
                // refused and the released workers are not blocked again.
                mIsDisposed = true;
                IsPaused = false;
                ReleaseLock(); // Release the "waiting" threads.
            }
        }

        /// <summary>
        /// Errors from setting the event are logged and swallowed, so Continue and Dispose never
        /// throw from here.
        /// </summary>
        private void ReleaseLock()
        {
            try
            {
                mEvent.Set();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to release lock");
            }
        }
    }
}
