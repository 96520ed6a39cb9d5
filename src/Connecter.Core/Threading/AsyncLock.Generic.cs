/*
 * Grants async, FIFO, per-key locks. Each request is queued on a task factory with parallelism 1,
 * which finds or creates the key's entry, enqueues the request and tries to grant it. A granted
 * request's task completes with an IDisposable; disposing it hands the lock to the next waiter.
 * When an entry's queue runs dry, the entry schedules its own removal from the map.
 */
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Threading
{
	public class AsyncLock<TItem>
	{
		/// <summary>
		/// Keys are compared with the dictionary's default equality, so equal keys share one queue.
		/// </summary>
		private readonly Dictionary<TItem, ItemEntry> mItemEntriesMap;
		private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;

		public AsyncLock()
		{
			this.mItemEntriesMap = new Dictionary<TItem, ItemEntry>();
			this.mTaskFactory = new LimitedConcurrencyLevelTaskFactory(maxDegreeOfParallelism: 1);
		}

		public Task<IDisposable> AcquireLockAsync(TItem item)
		{
			return AcquireLockAsync(item, CancellationToken.None);
		}

		public Task<IDisposable> AcquireLockAsync(TItem item, CancellationToken cancellation)
		{
			var itemLock = new ItemLock<TItem>(item);
			var tcs = new TaskCompletionSource<IDisposable>();

			// The returned task completes only through tcs; this continuation only logs a failure
			// of the queuing step.
			QueueLockDataAsync(itemLock, tcs, cancellation).ContinueWith(t =>
			{
				Log.Error(t.Exception, "Error while trying to enqueue lock for {0}", item);
			}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);

			return tcs.Task;
		}

		private Task QueueLockDataAsync(ItemLock<TItem> itemLock, TaskCompletionSource<IDisposable> source, CancellationToken cancellation)
		{
			return mTaskFactory.StartNew(() =>
			{
				var item = itemLock.Item;
				ItemEntry entry = null;

				if (!mItemEntriesMap.TryGetValue(item, out entry))
				{
					// Removal runs later on the factory, so it re-checks that the entry is still
					// idle and still mapped to the key, because a new request may have reused it
					// meanwhile.
					Action<ItemEntry> removeAsync = (e) => mTaskFactory.StartNew(() =>
					{
						ItemEntry current;
						if (!e.HasWaitingLockInQueue && !e.HasActiveLock
							&& mItemEntriesMap.TryGetValue(itemLock.Item, out current) && current == e)
						{
							mItemEntriesMap.Remove(itemLock.Item);
						}
					});

					entry = new ItemEntry(removeAsync);
					mItemEntriesMap.Add(item, entry);
				}

				entry.Enqueue(itemLock, source, cancellation);
				entry.ReturnNextLock();
			});
		}

		private class ItemLock<T> : IDisposable
		{
			public ItemLock(T item)
			{
				Item = item;
			}

			public readonly T Item;

			public Action<ItemLock<T>> OnLockReleased;

			/// <summary>
			/// Disposed after the lock was granted; only the first dispose releases the lock.
			/// </summary>
			public void Dispose()
			{
				var released = Interlocked.Exchange(ref OnLockReleased, null);
				if (released != null)
					released(this);

				GC.SuppressFinalize(this);
			}
		}

		private class ItemEntry
		{
			public ItemEntry(Action<ItemEntry> onEmpty)
			{
				this.mOnEmpty = onEmpty;
				this.mQueue = new Queue<ItemLockData>();
			}

			private readonly Action<ItemEntry> mOnEmpty;
			private readonly Queue<ItemLockData> mQueue;

			private readonly object mLock = new object();

			public bool HasActiveLock
			{
				get;
				private set;
			}

			public bool HasWaitingLockInQueue
			{
				get;
				private set;
			}

			public void Enqueue(ItemLock<TItem> itemLock, TaskCompletionSource<IDisposable> task, CancellationToken cancellation)
			{
				lock (mLock)
				{
					var data = new ItemLockData(itemLock, task, cancellation);
					mQueue.Enqueue(data);
					HasWaitingLockInQueue = true;
				}
			}

			public void ReturnNextLock()
			{
				lock (mLock)
				{
					if (HasActiveLock)
					{
						return;
					}

					ExecuteNext();
				}
			}

			private void ExecuteNext()
			{
				if (mQueue.Count == 0)
				{
					HasActiveLock = false;
					mOnEmpty(this);
					return;
				}

				var data = mQueue.Dequeue();
				HasWaitingLockInQueue = mQueue.Count > 0;

				var cancellation = data.CancellationToken;
				// Cancellation is checked only when the request reaches the head of the queue; the
				// token has no callback, so a canceled waiter's task ends when its turn comes, and
				// the loop moves on to the next request.
				if (cancellation.IsCancellationRequested)
				{
					data.Task.SetCanceled();
					ExecuteNext();
					return;
				}

				HasActiveLock = true;
				// The release callback is set before SetResult, because the awaiting code may
				// dispose the lock as soon as the task completes.
				data.ItemLock.OnLockReleased = (item) =>
				{
					lock (mLock)
					{
						ExecuteNext();
					}
				};

				data.Task.SetResult(data.ItemLock);
			}

			private class ItemLockData
			{
				public ItemLockData(ItemLock<TItem> itemLock, TaskCompletionSource<IDisposable> task, CancellationToken cancellation)
				{
					this.ItemLock = itemLock;
					this.Task = task;
					this.CancellationToken = cancellation;
				}

				public readonly ItemLock<TItem> ItemLock;
				public readonly TaskCompletionSource<IDisposable> Task;
				public readonly CancellationToken CancellationToken;
			}
		}
	}
}
