using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Threading
{
    /// <summary>
    /// This class is based on the Nito.AsyncEx AsyncLock class. the only difference is that it has priority behaviour.
    /// </summary>
    public class PriorityAsyncLock
    {
        /// <summary>
        /// The first entry is the next request to be granted; the granted holder is removed from
        /// the list, so only waiting requests are kept here.
        /// </summary>
        private readonly List<ItemLockData> mQueue;
        private readonly object mLock = new object();
        /// <summary>
        /// Single-concurrency factory, so queueing and granting run one request at a time in
        /// arrival order.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;

        /// <summary>
        /// Value that indicates if the lock is active.
        /// </summary>
        public bool HasActiveLock { get; private set; }

        /// <summary>
        /// Value that indicates if there are lock requests that are waiting in queue.
        /// </summary>
        public bool HasWaitingLockInQueue { get; private set; }

        /// <summary>
        /// Initializes the new instance.
        /// </summary>
        public PriorityAsyncLock()
        {
            mQueue = new List<ItemLockData>();
            //Sets the task factory with concurrency level of 1 allowed.
            //This means that for example if task "a" is currently scheduled to run,
            //tasks "b" and "c" will wait until the execution of "a" is done.
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        /// <summary>
        /// Returns an awaitable lock object.
        /// </summary>
        /// <param name="asyncLockPriority">Specifies the priority of the request, if high then the request being queued first regardles of all waiting tasks.</param>
        /// <returns>An awaitable task which yields an object that could be disposed to release the lock.</returns>
        public Task<IDisposable> AcquireLockAsync(AsyncLockPriority asyncLockPriority)
        {
            // Without a token the request can never be skipped as canceled once queued.
            return AcquireLockAsync(asyncLockPriority, CancellationToken.None);
        }

        /// <summary>
        /// Returns an awaitable lock object.
        /// </summary>
        /// <param name="asyncLockPriority">Specifies the priority of the request, if high then the request being queued first regardles of all waiting tasks.</param>
        /// <param name="cancellation">Specifies the cancellation token of the request, if cancellation is requested the owner that gets the lock
        /// will not be called.</param>
        /// <returns>An awaitable task which yields an object that could be disposed to release the lock.</returns>
        public Task<IDisposable> AcquireLockAsync(AsyncLockPriority asyncLockPriority, CancellationToken cancellation)
        {
            // The returned task completes with this same object, and disposing it hands the lock
            // to the next waiter.
            var itemLock = new ItemLock();
            var source = new TaskCompletionSource<IDisposable>();
            // A fault here is only logged; the returned task would then never complete, so callers
            // awaiting it would wait indefinitely.
            QueueLockDataAsync(asyncLockPriority, itemLock, source, cancellation)
                .ContinueWith(t =>
                                Log.Error(t.Exception, "Error while trying to enqueue lock"),
                                CancellationToken.None,
                                TaskContinuationOptions.OnlyOnFaulted,
                                TaskScheduler.Default);
            return source.Task;
        }

        private Task QueueLockDataAsync(AsyncLockPriority asyncLockPriority, ItemLock itemLock, TaskCompletionSource<IDisposable> source, CancellationToken cancellation)
        {
            // Enqueue and grant run together in one work item so a request is granted at the
            // earliest once it is in the list.
            var task = mTaskFactory.StartNew(() =>
            {
                Enqueue(asyncLockPriority, itemLock, source, cancellation);
                ReturnNextLock();
            });
            return task;
        }

        private void Enqueue(AsyncLockPriority asyncLockPriority, ItemLock itemLock, TaskCompletionSource<IDisposable> source, CancellationToken cancellation)
        {
            var data = new ItemLockData(itemLock, source, cancellation);
            lock (mLock)
            {
                // High priority goes to the front, ahead of all waiters; two high requests in a
                // row end up in reverse order, the later one first.
                if (asyncLockPriority == AsyncLockPriority.Hight && mQueue.Count > 0)
                {
                    //If item priority is high and there is a waiting item,
                    //then add this item at the begining of the queue (just after the active item)
                    mQueue.Insert(0, data);
                }
                else
                {
                    mQueue.Add(data);
                }
                // Set under the lock together with the list change so the flag matches the list
                // contents.
                HasWaitingLockInQueue = true;
            }
        }

        private void ReturnNextLock()
        {
            lock (mLock)
            {
                // While a lock is held, the new request just waits; the holder's dispose will pick
                // the next one.
                if (HasActiveLock)
                    //Do nothing there is active lock.
                    return;
                //Return next non cancelled lock request.
                ExecuteNext();
            }
        }

        /// <summary>
        /// Must be called with mLock held. Grants at most one request, dropping canceled ones, and
        /// clears HasActiveLock when none remain.
        /// </summary>
        private void ExecuteNext()
        {
            while (true)
            {
                if (mQueue.Count == 0)
                {
                    //There are no waiting locks in queue.
                    HasActiveLock = false;
                    return;
                }
                var next = mQueue.First();
                // Removed before granting so the list holds only waiting requests.
                mQueue.RemoveAt(0);
                HasWaitingLockInQueue = mQueue.Count > 0;
                // Cancellation is only checked when the request reaches the front; a token
                // canceled after the grant has no effect.
                if (next.CancellationToken.IsCancellationRequested)
                {
                    next.Task.SetCanceled();
                    continue;
                }
                HasActiveLock = true;

                //Set the item lock release method which triggers the execution of the next waiting lock.
                next.ItemLock.OnLockReleased = () =>
                {
                    lock (mLock)
                    {
                        ExecuteNext();
                    }
                };
                // SetResult may run awaiting continuations inline while mLock is still held, so
                // the owner can start inside this lock.
                next.Task.SetResult(next.ItemLock);
                break;
            }
        }

        //Holds the lock information.
        private class ItemLockData
        {
            /// <summary>
            /// Item lock object with distionctive informtation about the locked item.
            /// </summary>
            public readonly ItemLock ItemLock;

            /// <summary>
            /// Represent the lock task.
            /// </summary>
            public readonly TaskCompletionSource<IDisposable> Task;

            /// <summary>
            /// Represent the task cancellation token.
            /// </summary>
            public readonly CancellationToken CancellationToken;

            /// <summary>
            /// Initializes the item lock data.
            /// </summary>
            public ItemLockData(ItemLock itemLock, TaskCompletionSource<IDisposable> task, CancellationToken cancellation)
            {
                ItemLock = itemLock;
                Task = task;
                CancellationToken = cancellation;
            }
        }

        /// <summary>
        /// Represents a lock request.
        /// </summary>
        private class ItemLock : IDisposable
        {
            /// <summary>
            /// This property will is going to get the method of the next lock in the queue
            /// and is going to be invoked when this object is being disposed.
            /// </summary>
            public Action OnLockReleased;

            /// <summary>
            /// Releases the lock.
            /// </summary>
            public void Dispose()
            {
                //Invoke the current lock release method.
                var released = Interlocked.Exchange(ref OnLockReleased, null);
                if (released != null)
                    released();
                // The callback is taken only once, so later disposes release nothing.
                GC.SuppressFinalize(this);
            }
        }
    }
}
