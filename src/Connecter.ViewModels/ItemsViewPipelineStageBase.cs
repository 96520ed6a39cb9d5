/*
 * Runs asynchronous operations one at a time through a single-slot semaphore, sharing one
 * cancellation token with all of them. A counter tracks operations that are waiting or running.
 * When the last one completes, the OperationsFinished event is raised. Dispose cancels the token,
 * which drops queued operations and signals running ones.
 */
using System;
using System.Threading;
using System.Threading.Tasks;



namespace Connecter.ViewModels
{
    internal class ItemsViewPipelineStageBase
    {
        #region Fields

        /// <summary>
        /// Counts operations that are queued or running, so HasRunningOperations is true even while
        /// work only waits for the semaphore.
        /// </summary>
        protected volatile int mOperationsCount;
        /// <summary>
        /// An initial count of one lets only one operation run at a time.
        /// </summary>
        protected readonly SemaphoreSlim mOperationsSemaphor = new SemaphoreSlim(1);

        protected readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mTokenSource;

        #endregion

        #region Constr.

        public ItemsViewPipelineStageBase()
        {
            this.mTokenSource = new CancellationTokenSource();
            this.mCancellation = this.mTokenSource.Token;
        }

        #endregion

        #region Events

        public event EventHandler OperationsFinished;

        #endregion

        #region Properties

        public bool HasRunningOperations
        {
            get
            {
                return this.mOperationsCount > 0;
            }
        }

        #endregion

        #region Methods

        protected async Task ExecuteOperationAsync(Func<CancellationToken, Task> asyncOperation)
        {
            // This method awaits the provided asyncOperation.
            // Before and after awaiting handles all the bookkeeping required to keep track of the pipeline status.

            // Note that the asyncOperation will not be performed when the operation has been cancelled while it was still waiting for other operations to finish.


            if (this.mCancellation.IsCancellationRequested) return;


            // Counted before waiting, so a queued operation already counts as pending.
            Interlocked.Increment(ref this.mOperationsCount);

            try
            {
                await this.mOperationsSemaphor.WaitAsync(this.mCancellation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancelled while queued: the semaphore was never acquired, so it is not released
                // and no event is raised.
                Interlocked.Decrement(ref this.mOperationsCount);
                return;
            }


            try
            {
                // Cancellation is swallowed quietly and other exceptions are logged, so no
                // exception reaches the caller.
                await asyncOperation(this.mCancellation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while executing operation");
            }
            finally
            {
                Interlocked.Decrement(ref this.mOperationsCount);
                this.OnOperationFinished();
                this.mOperationsSemaphor.Release();
            }
        }

        private void OnOperationFinished()
        {
            // Example: with three operations queued the count goes 3, 2, 1, 0, and only the last
            // completion raises the event.
            if (this.mOperationsCount > 0) return;

            var handler = this.OperationsFinished;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            // Cancels before disposing, so queued waits end and running operations see the token
            // as cancelled.
            this.mTokenSource.Cancel();
            this.mTokenSource.Dispose();

            this.OnDispose();

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
