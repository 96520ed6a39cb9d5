/*
 * Pushes a fixed list of items through an asynchronous callback in batches of a set size on a
 * thread-pool task, stopping at the first failure or cancellation. The returned task does not
 * fault when a batch fails, so callers read IsSuccessful, IsCancelled, Exception and
 * ProcessedItemsCount after awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Returning task from ExecuteAsync.")]
    public class AsyncBatcher<T>
    {
        public bool IsSuccessful { get; private set; }
        public bool IsCancelled { get; private set; }
        /// <summary>
        /// A cancelled run leaves IsSuccessful false, so IsErrored is also true in that case.
        /// </summary>
        public bool IsErrored { get { return !IsSuccessful; } }
        public Exception Exception { get; private set; }
        public int ProcessedItemsCount { get; private set; }

        public AsyncBatcher(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation)
        {
            mBatchSize = batchSize;
            mItems = items;
            mProcessBatchAsync = processBatchAsync;
            mCancellation = cancellation;
            ProcessedItemsCount = 0;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                var batch = new List<T>(mBatchSize);
                for (int i = 0; i < mItems.Count; i++)
                {
                    batch.Add(mItems[i]);
                    // With a batch size of 3 and 7 items, two batches of 3 go out here and the
                    // last item is sent after the loop.
                    if (batch.Count >= mBatchSize)
                    {
                        // A failed or cancelled batch ends the run with IsSuccessful still false.
                        if (!await TryProcessBatchAsync(batch).ConfigureAwait(continueOnCapturedContext: false)) return;
                    }
                }

                // Push remaining items
                if (batch.Count > 0) IsSuccessful = await TryProcessBatchAsync(batch).ConfigureAwait(continueOnCapturedContext: false);
                else IsSuccessful = true;
            });
        }

        private async Task<bool> TryProcessBatchAsync(List<T> batch)
        {
            // Cancellation is checked only between batches; a batch that is already running is not
            // interrupted here.
            if (mCancellation.IsCancellationRequested)
            {
                IsCancelled = true;
                return false;
            }

            try
            {
                await mProcessBatchAsync(batch).ConfigureAwait(continueOnCapturedContext: false);

                ProcessedItemsCount += batch.Count;

                // The same list is reused for every batch, so the callback must not keep a
                // reference to it.
                batch.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Exception = ex;
                IsSuccessful = false;
                return false;
            }
        }

        private readonly int mBatchSize;
        private readonly IReadOnlyList<T> mItems;
        private readonly CancellationToken mCancellation;
        private readonly Func<IReadOnlyList<T>, Task> mProcessBatchAsync;
    }
}
