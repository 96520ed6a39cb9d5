/*
 * Runs actions against a single ItemsContainer one at a time on a scheduler limited to one
 * concurrent task, so container work is serialized. While EnableTasks is false, new tasks wait in
 * a queue; setting it to true starts the queued tasks in order, and later tasks start at once.
 * Each task receives the shared cancellation token that Dispose cancels, and failures are logged
 * by a continuation that runs only on fault. One lock guards the enable flag, the queue and the
 * disposed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using sybelio.Diagnostics;

namespace Connecter.Model
{
    public class ItemsContainerTasksManager : IDisposable
    {
        private bool mIsDisposed;
        private readonly Queue<Task> mTaskQueue;
        private readonly ItemsContainer mItemsContainer;
        private readonly LimitedConcurrencyLevelTaskScheduler mContainerTasksScheduler;
        private CancellationTokenSource mCancellationTokenSource;
        private CancellationToken CancellationToken => mCancellationTokenSource.Token;

        private bool mEnableTasks;
        private readonly object mLock = new object();

        public bool EnableTasks {
            get {
                lock (mLock) {
                    return mEnableTasks;
                }
            }
            set {
                lock (mLock) {
                    // Setting the current value again does nothing; setting false only holds back
                    // new tasks and does not stop those already started.
                    if (mEnableTasks == value)
                        return;
                    mEnableTasks = value;
                    if (mEnableTasks) {
                        while (mTaskQueue.Any()) {
                            var containerTask = mTaskQueue.Dequeue();
                            containerTask.Start(mContainerTasksScheduler);
                        }
                    }
                }
            }
        }

        public ItemsContainerTasksManager(ItemsContainer container)
        {
            mItemsContainer = container;
            mTaskQueue = new Queue<Task>();
            mContainerTasksScheduler = new LimitedConcurrencyLevelTaskScheduler(1);
            mCancellationTokenSource = new CancellationTokenSource();
        }

        public Task StartContainerTask(Action<ItemsContainer, CancellationToken> action, string errorMessage = "Error while modifying ItemsContainer!")
        {
            lock (mLock) {
                // After Dispose no task is created and callers receive null.
                if (mIsDisposed) return null;

                var task = new Task(() => {
                    action(mItemsContainer, CancellationToken);
                }, CancellationToken);
                // The continuation uses CancellationToken.None so logging is not cancelled along
                // with the tasks, and it runs on the default scheduler rather than the single-slot
                // one.
                task.ContinueWith(t => { Log.Error(t.Exception, errorMessage); }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
                if (mEnableTasks)
                {
                    task.Start(mContainerTasksScheduler);
                }
                else
                {
                    mTaskQueue.Enqueue(task);
                }
                return task;
            }
        }

        public void Dispose()
        {
            CancellationTokenSource cts;
            lock (mLock) {
                if (mIsDisposed)
                    return;
                mIsDisposed = true;
                // Cancelling under the lock keeps StartContainerTask from creating a task while
                // the source is being torn down.
                cts = mCancellationTokenSource;
                mCancellationTokenSource = null;
                if (cts != null)
                {
                    cts.Cancel();
                    cts.Dispose();
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
