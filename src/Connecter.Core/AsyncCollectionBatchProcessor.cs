/*
 * Splits a fixed list of items into consecutive batches and awaits a caller-supplied callback for
 * each one, on a thread-pool task. ExecuteAsync fills one reused list and passes it to
 * TryProcessBatchAsync each time it is full, then once more for any remainder.
 * TryProcessBatchAsync records the outcome in the public status properties, which are meaningful
 * only after the returned task completes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace Connecter {
	public class AsyncCollectionBatchProcessor<T> {
		private readonly int mBatchSize;
		private readonly IReadOnlyList<T> mItems;
		private readonly CancellationToken mCancellation;
		private readonly Func<IReadOnlyList<T>, Task> mProcessBatchAsync;
		public bool IsSuccessful { get; private set; }
		public bool IsCancelled { get; private set; }
		public bool IsErrored { get { return !this.IsSuccessful; } }
		public Exception Exception { get; private set; }
		public int ProcessedItemsCount { get; private set; }
		public AsyncCollectionBatchProcessor(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation) {
			this.mBatchSize = batchSize;
			this.mItems = items;
			this.mProcessBatchAsync = processBatchAsync;
			this.mCancellation = cancellation;
			this.ProcessedItemsCount = 0;
		}
		public Task ExecuteAsync() {
			// Task.Run moves the whole loop off the caller's thread, and ConfigureAwait(false)
			// keeps later continuations off any captured context.
			return Task.Run(async delegate {
				var batch = new List<T>(this.mBatchSize);
				for(int i = 0; i < this.mItems.Count; i++) {
					batch.Add(this.mItems[i]);
					if(batch.Count >= this.mBatchSize) {
						bool success = await this.TryProcessBatchAsync(batch).ConfigureAwait(false);
						// A failed batch ends the run with IsSuccessful still false, so IsErrored
						// reads true and Exception holds the cause.
						if(success == false)
							return;
					}
				}
				if(batch.Count > 0)
					this.IsSuccessful = await this.TryProcessBatchAsync(batch).ConfigureAwait(false);
				else
					this.IsSuccessful = true;
			});
		}
		private async Task<bool> TryProcessBatchAsync(List<T> batch) {
			if(this.mCancellation.IsCancellationRequested) {
				this.IsCancelled = true;
				this.mCancellation.ThrowIfCancellationRequested();
			}
			try {
				await this.mProcessBatchAsync(batch).ConfigureAwait(false);
				this.ProcessedItemsCount += batch.Count;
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
