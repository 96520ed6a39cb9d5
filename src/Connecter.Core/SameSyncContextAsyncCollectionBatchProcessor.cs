/*
 * Cuts a list into consecutive batches of the given size plus a final shorter one, awaiting the
 * callback directly. The loop therefore starts on the caller's thread and, with no
 * ConfigureAwait(false), each continuation resumes on the caller's synchronization context. The
 * status properties report success, the captured exception, cancellation and the processed count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Connecter {
	public static class SameSyncContextAsyncCollectionBatchProcessor {
		public static SameSyncContextAsyncCollectionBatchProcessor<T> Create<T>(
			int batchSize,
			IReadOnlyList<T> items,
			Func<IReadOnlyList<T>, Task> processBatchAsync
		) {
			// Without a token, cancellation can come only from an OperationCanceledException
			// raised by the callback itself.
			return SameSyncContextAsyncCollectionBatchProcessor.Create(
				batchSize,
				items,
				processBatchAsync,
				CancellationToken.None
			);
		}
		public static SameSyncContextAsyncCollectionBatchProcessor<T> Create<T>(
			int batchSize,
			IReadOnlyList<T> items,
			Func<IReadOnlyList<T>, Task> processBatchAsync,
			CancellationToken cancellation
		) {
			return new SameSyncContextAsyncCollectionBatchProcessor<T>(
				batchSize,
				items,
				processBatchAsync,
				cancellation
			);
		}
	}
	public class SameSyncContextAsyncCollectionBatchProcessor<T> {
		private readonly int mBatchSize;
		private readonly IReadOnlyList<T> mItems;
		private readonly CancellationToken mCancellation;
		private readonly Func<IReadOnlyList<T>, Task> mProcessBatchAsync;
		public bool IsSuccessful { get; private set; }
		public bool IsCancelled { get; private set; }
		public bool IsErrored { get { return !this.IsSuccessful; } }
		public Exception Exception { get; private set; }
		public int ProcessedItemsCount { get; private set; }
		public SameSyncContextAsyncCollectionBatchProcessor(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation) {
			this.mBatchSize = batchSize;
			this.mItems = items;
			this.mProcessBatchAsync = processBatchAsync;
			this.mCancellation = cancellation;
			this.ProcessedItemsCount = 0;
		}
		public async Task ExecuteAsync() {
			var batch = new List<T>(this.mBatchSize);
			for(int i = 0; i < this.mItems.Count; i++) {
				batch.Add(this.mItems[i]);
				// With a size of 3 and 7 items, batches go out after items 3 and 6, and the last
				// item is sent after the loop, for a count of 7.
				if(batch.Count >= this.mBatchSize) {
					bool success = await this.TryProcessBatchAsync(batch);
					if(success == false)
						return;
				}
			}
			if(batch.Count > 0)
				this.IsSuccessful = await this.TryProcessBatchAsync(batch);
			else
				this.IsSuccessful = true;
		}
		private async Task<bool> TryProcessBatchAsync(List<T> batch) {
			// A cancellation seen before a batch sets IsCancelled and throws out of ExecuteAsync,
			// leaving IsSuccessful false.
			if(this.mCancellation.IsCancellationRequested) {
				this.IsCancelled = true;
				this.mCancellation.ThrowIfCancellationRequested();
			}
			try {
				await this.mProcessBatchAsync(batch);
				this.ProcessedItemsCount += batch.Count;
				// The same list is reused for the next batch, so a callback that keeps it must
				// copy the items first.
				batch.Clear();
				return true;
			}
			catch(OperationCanceledException) {
				this.IsCancelled = true;
				throw;
			}
			catch(Exception ex) {
				this.Exception = ex;
				this.IsSuccessful = false;
				return false;
			}
		}
	}
}
