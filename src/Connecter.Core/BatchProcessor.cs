/*
 * Buffers items pushed in by the caller and runs a synchronous callback over the whole buffer as
 * soon as it holds at least the batch size. The static class only forwards to the constructors.
 * FinalizeBatch, which Dispose also calls, flushes a smaller remainder, and the NoThrow variants
 * return any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Connecter {
	public static class BatchProcessor {
		public static BatchProcessor<T> Create<T>(int batchSize, Action<IReadOnlyList<T>> processBatch) {
			return new BatchProcessor<T>(batchSize, processBatch);
		}
		public static BatchProcessor<T> Create<T>(int batchSize, Action<IReadOnlyList<T>, CancellationToken> processBatch, CancellationToken cancellation) {
			return new BatchProcessor<T>(batchSize, processBatch, cancellation);
		}
	}
	public partial class BatchProcessor<T> : IDisposable {
		private readonly int mBatchSize;
		private readonly CancellationToken mCancellation;
		private readonly Action<IReadOnlyList<T>, CancellationToken> mProcessBatch;
		private readonly List<T> mBatch;
		public int ProcessedItemsCount { get; private set; }
		public BatchProcessor(int batchSize, Action<IReadOnlyList<T>, CancellationToken> processBatch, CancellationToken cancellation) {
			this.mBatch = new List<T>(batchSize);
			this.mBatchSize = batchSize;
			this.mProcessBatch = processBatch;
			this.mCancellation = cancellation;
		}
		public void Add(T item) {
			this.AddRange(new[] {
				item,
			});
		}
		public void AddRange(IEnumerable<T> items) {
			this.mBatch.AddRange(items);
			// The whole buffer is flushed, not just batchSize items: with a size of 3, an AddRange
			// of 5 items sends one batch of 5.
			if(this.mBatch.Count >= this.mBatchSize)
				this.ProcessBatch();
		}
		public Exception AddNoThrow(T item) {
			return this.AddRangeNoThrow(new[] {
				item,
			});
		}
		public Exception AddRangeNoThrow(IEnumerable<T> items) {
			try {
				this.AddRange(items);
				return null;
			}
			catch(Exception e) {
				return e;
			}
		}
		public void FinalizeBatch() {
			if(this.mBatch.Count > 0)
				this.ProcessBatch();
		}
		public Exception FinalizeBatchNoThrow() {
			try {
				this.FinalizeBatch();
				return null;
			}
			catch(Exception e) {
				return e;
			}
		}
		public void Reset() {
			// Buffered items are dropped without being processed.
			this.mBatch.Clear();
			this.ProcessedItemsCount = 0;
		}
		public void Dispose() {
			this.FinalizeBatch();
			GC.SuppressFinalize(this);
		}
		private void ProcessBatch() {
			// Cancellation or a throwing callback leaves the buffer and the count untouched, so
			// the next flush sends those items again.
			this.mCancellation.ThrowIfCancellationRequested();
			this.mProcessBatch(this.mBatch, this.mCancellation);
			this.ProcessedItemsCount += this.mBatch.Count;
			this.mBatch.Clear();
		}
	}
}
