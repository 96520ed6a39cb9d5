/*
 * Collects items into an in-memory buffer and hands the buffer to a caller-supplied asynchronous
 * callback once it holds at least the batch size. Adds, finalize and reset all run under one async
 * lock, so only one of them touches the buffer or runs the callback at a time. Callers add items,
 * then call FinalizeBatchAsync once to flush the remainder. The NoThrow variants return any
 * failure and record it in Exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Threading;


namespace Connecter
{
    /// <summary>
    /// Each item that is added is added to a batch, and when the number of items added reach the batch size,
    /// the batch is processed by a special asynchronous methdo.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AsyncBatch<T>
    {
        /// <summary>
        /// Counts only items whose callback finished without throwing; ResetAsync sets it back to
        /// zero.
        /// </summary>
        public int ProcessedItemsCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Filled only by the NoThrow methods; failures from the throwing variants are not recorded
        /// here.
        /// </summary>
        public IEnumerable<Exception> Exceptions { get { return mExceptions; } }


        /// <summary>
        /// The callback receives the live buffer, so this lock keeps other adds or resets from
        /// changing it while processing runs.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();
        private readonly int mBatchSize;
        private readonly CancellationToken mCancellation;
        private readonly List<T> mBatch;
        private readonly Func<IReadOnlyList<T>, Task> mProcessBatchAsync;
        private readonly List<Exception> mExceptions = new List<Exception>();

        public AsyncBatch(int batchSize, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation)
        {
            mBatch = new List<T>(batchSize);
            mBatchSize = batchSize;
            mProcessBatchAsync = processBatchAsync;
            mCancellation = cancellation;
        }

        public Task AddAsync(T item)
        {
            return AddRangeAsync( new[] { item } );
        }

        public Task<Exception> AddNoThrowAsync(T item)
        {
            return AddRangeNoThrowAsync(new[] { item });
        }

        public async Task AddRangeAsync(IEnumerable<T> items)
        {
            using( await mLock.AcquireLockAsync().ConfigureAwait(false) )
            {
                // The whole range is appended before the size check, so a batch can exceed the
                // batch size: with size 3 and 1 item pending, adding 5 items sends all 6 in one
                // call.
                mBatch.AddRange(items);
                if( mBatch.Count >= mBatchSize ) await TryProcessBatchAsync().ConfigureAwait(false);
            }
        }

        public async Task<Exception> AddRangeNoThrowAsync(IEnumerable<T> items)
        {
            try
            {
                await AddRangeAsync(items).ConfigureAwait(false);
                return null;
            }
            catch(Exception exc )
            {
                mExceptions.Add(exc);
                return exc;
            }
        }

        /// <summary>
        /// Finalizes the batch by submitting the remaining items that did not make a batch.
        /// This method should only be called once, after all the items have been added.
        /// </summary>
        public async Task FinalizeBatchAsync()
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // An empty buffer is skipped, so the callback never receives an empty list.
                if (mBatch.Count > 0) await TryProcessBatchAsync().ConfigureAwait(false);
            }
        }

        public async Task<Exception> FinalizeBatchNoThrowAsync()
        {
            try
            {
                await FinalizeBatchAsync().ConfigureAwait(false);
                return(null);
            }
            catch(Exception exc )
            {
                mExceptions.Add(exc);
                return exc;
            }
        }


        public async Task ResetAsync()
        {
            using( await mLock.AcquireLockAsync().ConfigureAwait(false) )
            {
                // Pending items are discarded without being processed.
                mBatch.Clear();
                ProcessedItemsCount = 0;
            }
        }


        private async Task TryProcessBatchAsync()
        {
            // Checked before each callback; if cancelled, the items stay buffered.
            mCancellation.ThrowIfCancellationRequested();
            // The buffer itself is passed, so the callback must not keep it, because it is cleared
            // right after.
            await mProcessBatchAsync(mBatch).ConfigureAwait(false);
            ProcessedItemsCount += mBatch.Count;
            // If the callback throws, the count and clear are skipped, so the failed items stay
            // and are resent with the next batch.
            mBatch.Clear();
        }
    }



    public static class AsyncBatcher
    {
        /// <summary>
        /// Forwards its arguments to the AsyncBatcher&lt;T&gt; constructor, letting T be inferred
        /// from the items.
        /// </summary>
        public static AsyncBatcher<T> Create<T>(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation)
        {
            return new AsyncBatcher<T>(batchSize, items, processBatchAsync, cancellation);
        }
    }
}
