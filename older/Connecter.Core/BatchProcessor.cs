/*
 * Buffers items and hands them to a callback in groups, together with a cancellation token. Items
 * arrive through Add or AddRange, and once the buffer reaches the batch size the callback runs on
 * the whole buffer, ProcessedItemsCount grows and the buffer empties. FinalizeBatch flushes a
 * partial remainder, and Dispose calls it. Reset drops pending items without processing them. The
 * NoThrow variants return the caught exception, or null on success.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Connecter
{
    public static class BatchProcessor
    {
        public static BatchProcessor<T> Create<T>(int batchSize, Action<IReadOnlyList<T>> processBatch)
        {
            return new BatchProcessor<T>(batchSize, processBatch);
        }

        public static BatchProcessor<T> Create<T>(int batchSize, Action<IReadOnlyList<T>, CancellationToken> processBatch, CancellationToken cancellation)
        {
            return new BatchProcessor<T>(batchSize, processBatch, cancellation);
        }
    }

    public partial class BatchProcessor<T> : IDisposable
    {
        /// <summary>
        /// Counts the items whose callback returned normally since construction or the last Reset.
        /// </summary>
        public int ProcessedItemsCount { get; private set; }

        public BatchProcessor(int batchSize, Action<IReadOnlyList<T>, CancellationToken> processBatch, CancellationToken cancellation)
        {
            mBatch = new List<T>(batchSize);
            mBatchSize = batchSize;
            mProcessBatch = processBatch;
            mCancellation = cancellation;
        }

        public void Add(T item)
        {
            AddRange(new T[] { item });
        }

        public void AddRange(IEnumerable<T> items)
        {
            mBatch.AddRange(items);

            // The check runs once after the whole range is added, so a batch can exceed the size:
            // with a size of 3, adding 5 items at once sends all 5 in one call.
            if (mBatch.Count >= mBatchSize)
            {
                ProcessBatch();
            }
        }

        public Exception AddNoThrow(T item)
        {
            return AddRangeNoThrowAsync(new T[] { item });
        }

        public Exception AddRangeNoThrowAsync(IEnumerable<T> items)
        {
            try
            {
                AddRange(items);

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        public void FinalizeBatch()
        {
            if (mBatch.Count > 0)
            {
                ProcessBatch();
            }
        }

        public Exception FinalizeBatchNoThrow()
        {
            try
            {
                FinalizeBatch();

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        public void Reset()
        {
            mBatch.Clear();
            ProcessedItemsCount = 0;
        }

        #region IDisposable Members

        public void Dispose()
        {
            FinalizeBatch();
        }

        #endregion

        private void ProcessBatch()
        {
            // A cancelled token throws here before the callback runs, so the items stay buffered.
            mCancellation.ThrowIfCancellationRequested();
            // The callback receives the live buffer, which is cleared once it returns, so it must
            // copy any items it keeps. If the callback throws, the items stay and go out again
            // with the next batch.
            mProcessBatch(mBatch, mCancellation);

            ProcessedItemsCount += mBatch.Count;
            
            mBatch.Clear();
        }

        private readonly int mBatchSize;
        private readonly CancellationToken mCancellation;
        private readonly Action<IReadOnlyList<T>, CancellationToken> mProcessBatch;
        private readonly List<T> mBatch;
    }
}
