/*
 * Collects items into a shared buffer and hands the buffer to a caller-supplied delegate once it
 * reaches the batch size. Every add, flush and reset runs under one async lock, so batches are
 * processed one at a time. The NoThrow variants return a failure and record it instead of
 * throwing. FinalizeBatchAsync must be called at the end to flush a partial batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;

namespace Connecter
{
	public class AsyncBatchProcessor<T>
	{
		private readonly Threading.AsyncLock mLock = new Connecter.Threading.AsyncLock();
		private readonly List<T> mBatch;
		private readonly int mBatchSize;
		private readonly CancellationToken mCancellation;
		private readonly List<Exception> mExceptions = new List<Exception>();
		private readonly Func<IReadOnlyList<T>, Task> mProcessBatchAsync;
		public int ProcessedItemsCount { get; private set; }

		public IEnumerable<Exception> Exceptions
		{
			get
			{
				return mExceptions;
			}
		}

		public AsyncBatchProcessor(int batchSize, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation)
		{
			mBatch = new List<T>(batchSize);
			mBatchSize = batchSize;
			mProcessBatchAsync = processBatchAsync;
			mCancellation = cancellation;
		}

		public Task AddAsync(T item)
		{
			return AddRangeAsync(new[] { item });
		}

		public Task<Exception> AddNoThrowAsync(T item)
		{
			return AddRangeNoThrowAsync(new[] { item });
		}

		/// <summary>
		/// The flush check runs after the whole range is appended, so a batch can exceed the size.
		/// With size 3, adding 2 items buffers them, and adding 2 more passes all 4 in one call.
		/// </summary>
		public async Task AddRangeAsync(IEnumerable<T> items)
		{
			using (await mLock.AcquireLockAsync().ConfigureAwait(false))
			{
				mBatch.AddRange(items);
				if (mBatch.Count >= mBatchSize)
					await TryProcessBatchAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Returns null on success, otherwise the caught exception, which is also appended to
		/// Exceptions.
		/// </summary>
		public async Task<Exception> AddRangeNoThrowAsync(IEnumerable<T> items)
		{
			try
			{
				await AddRangeAsync(items).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// The list is written outside the async lock, so appends are guarded by a lock on
				// the list itself.
				lock (mExceptions)
					mExceptions.Add(ex);
				return ex;
			}

			return null;
		}

		/// <summary>
		/// Flushes whatever is left below the batch size and does nothing when the buffer is empty.
		/// </summary>
		public async Task FinalizeBatchAsync()
		{
			using (await mLock.AcquireLockAsync().ConfigureAwait(false))
			{
				if (mBatch.Count > 0)
					await TryProcessBatchAsync().ConfigureAwait(false);
			}
		}

		public async Task<Exception> FinalizeBatchNoThrowAsync()
		{
			try
			{
				await FinalizeBatchAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				lock (mExceptions)
					mExceptions.Add(ex);
				return ex;
			}

			return null;
		}

		/// <summary>
		/// Drops buffered items without processing them and restarts the processed count.
		/// </summary>
		public async Task ResetAsync()
		{
			using (await mLock.AcquireLockAsync().ConfigureAwait(false))
			{
				mBatch.Clear();
				ProcessedItemsCount = 0;
			}
		}

		/// <summary>
		/// The delegate receives the live buffer, which is cleared only after its task completes.
		/// If cancellation or the delegate throws, the items stay buffered and the count is
		/// unchanged, so the next add or finalize passes them again.
		/// </summary>
		private async Task TryProcessBatchAsync()
		{
			mCancellation.ThrowIfCancellationRequested();
			await mProcessBatchAsync(mBatch).ConfigureAwait(false);
			ProcessedItemsCount += mBatch.Count;
			mBatch.Clear();
		}
	}

	public static class AsyncCollectionBatchProcessor
	{
		public static AsyncCollectionBatchProcessor<T> Create<T>(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync)
		{
			return Create(batchSize, items, processBatchAsync, CancellationToken.None);
		}

		public static AsyncCollectionBatchProcessor<T> Create<T>(int batchSize, IReadOnlyList<T> items, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation)
		{
			return new AsyncCollectionBatchProcessor<T>(batchSize, items, processBatchAsync, cancellation);
		}
	}
}
