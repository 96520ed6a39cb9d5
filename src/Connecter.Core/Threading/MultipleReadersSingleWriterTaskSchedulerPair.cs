/*
 * Provides two TaskSchedulers that enforce a readers/writer rule: up to maxConcurrentReadersCount
 * reader tasks run together, while a writer task runs alone. Both schedulers forward queued tasks
 * to QueueReader or QueueWriter. These decide, on the single-slot synchronization factory, whether
 * to run the task now or hold it in a queue. mStatus is the shared state: -1 while a writer runs,
 * otherwise the number of running readers. Each task's completion continuation updates mStatus and
 * calls ExecuteNext, which releases waiting readers before writers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

namespace Connecter.Threading
{
    public class MultipleReadersSingleWriterTaskSchedulerPair : IReadersWritersTaskSchedulerPair, IDisposable
    {
        /// <summary>
        /// Bridges the TaskScheduler API to the pair: queuing is delegated, and ExecuteTask runs an
        /// admitted task on the underlying factory.
        /// </summary>
        private class Scheduler : System.Threading.Tasks.TaskScheduler
        {
            private readonly TaskFactory mTaskFactory;
            private readonly Action<Task> mQueueTask;
            private readonly Func<IEnumerable<Task>> mGetScheduledTasks;
            /// <summary>
            /// True only on a thread that is currently inside ExecuteTask of this instance.
            /// TryExecuteTaskInline inlines only there, so tasks are not run inline on other
            /// threads, outside the admission done in QueueReader and QueueWriter.
            /// </summary>
            private readonly ThreadLocal<bool> mThreadLocal;

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                // Returns an array copy of the waiting queue, so the caller's enumeration is not
                // affected by later enqueues.
                return this.mGetScheduledTasks();
            }

            public Scheduler(TaskFactory taskFactory, Action<Task> queueTask, Func<IEnumerable<Task>> getScheduledTasks) 
            {
                this.mTaskFactory = taskFactory;
                this.mGetScheduledTasks = getScheduledTasks;
                this.mQueueTask = queueTask;
                this.mThreadLocal = new ThreadLocal<bool>();
            }
        
            public void ExecuteTask(Task task)
            {
                this.mTaskFactory.StartNew(() => {
                    this.mThreadLocal.Value = true;
                    try {
                         this.TryExecuteTask(task);
                    }
                    finally {
                        this.mThreadLocal.Value = false;
                    }
                });              
            }

            protected override void QueueTask(Task task)
            {
                this.mQueueTask(task);
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return this.mThreadLocal.Value && this.TryExecuteTask(task);
            }
        }

        private bool mIsDisposed;
        private readonly IDisposable mTaskSchedulerToDispose;
        private readonly Queue<Task> mWritersQueue;
        private readonly Queue<Task> mReadersQueue;
        private readonly Scheduler mWritersTaskScheduler;
        private readonly Scheduler mReadersTaskScheduler;
        private readonly LimitedConcurrencyLevelTaskFactory mSynchronizationFactory;
        private int mStatus;
        private int mMaxConcurrentReadersCount;

        public System.Threading.Tasks.TaskScheduler WritersTaskScheduler
        {
            get { return this.mWritersTaskScheduler; }
        }

        public System.Threading.Tasks.TaskScheduler ReadersTaskScheduler
        {
            get { return this.mReadersTaskScheduler; }
        }

        public MultipleReadersSingleWriterTaskSchedulerPair(int maxConcurrentReadersCount, bool useDefaultThreadPool)
        {

            this.mMaxConcurrentReadersCount = maxConcurrentReadersCount;
            this.mWritersQueue = new Queue<Task>();
            this.mReadersQueue = new Queue<Task>();

            // With useDefaultThreadPool false, a QueuedTaskScheduler sized by
            // maxConcurrentReadersCount is created. Only that scheduler is disposable;
            // TaskScheduler.Default gives null here and is never disposed.
            var threadPoolTaskScheduler = useDefaultThreadPool ? TaskScheduler.Default : new QueuedTaskScheduler(maxConcurrentReadersCount);
            this.mTaskSchedulerToDispose = threadPoolTaskScheduler as IDisposable;

            var taskFactory = new TaskFactory(threadPoolTaskScheduler);

            this.mWritersTaskScheduler = new Scheduler(taskFactory, this.QueueWriter, () => this.mWritersQueue.ToArray());                           
            this.mReadersTaskScheduler = new Scheduler(taskFactory, this.QueueReader, () => this.mReadersQueue.ToArray());

            this.mSynchronizationFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        public void Dispose()
        {
            if (this.mIsDisposed) {
                return;
            }

            this.mIsDisposed = true;

            if (this.mTaskSchedulerToDispose != null) {
                this.mTaskSchedulerToDispose.Dispose();
            }
        }

        private void QueueWriter(Task task)
        {
            this.mSynchronizationFactory.StartNew(() => { 
                // Any nonzero status makes the writer wait, whether a writer or at least one
                // reader is running.
                if (this.mStatus != 0)
                {
                    this.mWritersQueue.Enqueue(task);
                }
                else {
                    this.mWritersTaskScheduler.ExecuteTask(task);
                    this.mStatus = -1;
                }

                // Registered for both queued and started tasks. It runs only after the task has
                // actually executed, and it resets mStatus to 0 because the finishing writer was
                // the only task running.
                task.WhenFinishes(t => {
                    this.mStatus = 0;
                    this.ExecuteNext();
                }, this.mSynchronizationFactory.Scheduler);
            });
        }

        private void QueueReader(Task task)
        {
            this.mSynchronizationFactory.StartNew(() => {
                // Example with a limit of 3: at status 2 the reader starts and status becomes 3;
                // the next reader is queued until one finishes.
                if (this.mStatus == -1 || this.mStatus == this.mMaxConcurrentReadersCount) {
                    this.mReadersQueue.Enqueue(task);
                }
                else {
                    this.mReadersTaskScheduler.ExecuteTask(task);
                    this.mStatus++;
                }

                task.WhenFinishes(t => {
                    this.mStatus--;
                    this.ExecuteNext();
                }, this.mSynchronizationFactory.Scheduler);
            });
        }

        private void ExecuteNext()
        {
            // Waiting readers are admitted first, up to the limit, and a writer starts only if no
            // reader is running afterwards. Example with a limit of 2: a writer ends (status 0)
            // while two readers and one writer wait, so both readers start and the writer waits
            // until status returns to 0.
            while (this.mReadersQueue.Count > 0 && this.mStatus < this.mMaxConcurrentReadersCount) {
                var nextReader = this.mReadersQueue.Dequeue();
                this.mReadersTaskScheduler.ExecuteTask(nextReader);
                this.mStatus++;
            }
            if (this.mStatus == 0 && this.mWritersQueue.Count > 0) {
                var nextWriter = this.mWritersQueue.Dequeue();
                this.mWritersTaskScheduler.ExecuteTask(nextWriter);
                this.mStatus = -1;
            }
        }


    }
}
