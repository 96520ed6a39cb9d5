namespace System.Threading.Tasks.Schedulers
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Runs tasks either on its own threads or on a target scheduler with a concurrency limit.
    /// Besides its own queue it hands out priority queues (<see cref="ActivateNewQueue"/>): a
    /// queue with a lower priority number is served first; tasks queued on the scheduler itself
    /// come before any of them.
    /// </summary>
    public class QueuedTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly object mLock = new object();
        private readonly Queue<Task> mTasks = new Queue<Task>();
        private readonly List<PriorityQueue> mQueues = new List<PriorityQueue>();
        private readonly ThreadLocal<bool> mIsWorkerThread = new ThreadLocal<bool>();

        private readonly TaskScheduler mTargetScheduler;
        private readonly int mConcurrencyLevel;
        private readonly Thread[] mThreads;
        private int mRunningWorkersCount;
        private bool mIsDisposed;

        /// <summary>
        /// Runs the tasks on threadCount threads of its own.
        /// </summary>
        public QueuedTaskScheduler(int threadCount)
        {
            if (threadCount < 1)
                throw new ArgumentOutOfRangeException(nameof(threadCount));

            mConcurrencyLevel = threadCount;
            mThreads = new Thread[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                mThreads[i] = new Thread(RunOnOwnThread) { IsBackground = true, Name = "QueuedTaskScheduler thread " + i };
                mThreads[i].Start();
            }
        }

        /// <summary>
        /// Runs the tasks on the target scheduler, as many at once as the target allows.
        /// </summary>
        public QueuedTaskScheduler(TaskScheduler targetScheduler)
            : this(targetScheduler, 0)
        {
        }

        /// <summary>
        /// Runs the tasks on the target scheduler, at most maxConcurrencyLevel at once (0 or less:
        /// the target's own level).
        /// </summary>
        public QueuedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel)
        {
            if (targetScheduler == null)
                throw new ArgumentNullException(nameof(targetScheduler));

            mTargetScheduler = targetScheduler;
            mConcurrencyLevel = maxConcurrencyLevel > 0 ? Math.Min(maxConcurrencyLevel, targetScheduler.MaximumConcurrencyLevel) : targetScheduler.MaximumConcurrencyLevel;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return mConcurrencyLevel; }
        }

        /// <summary>
        /// A scheduler whose tasks are run by this one, after the tasks of queues with a lower
        /// priority number.
        /// </summary>
        public TaskScheduler ActivateNewQueue(int priority)
        {
            var queue = new PriorityQueue(this, priority);
            lock (mLock)
            {
                // Stable order: same priority keeps creation order.
                int index = mQueues.FindIndex(q => q.Priority > priority);
                mQueues.Insert(index < 0 ? mQueues.Count : index, queue);
            }
            return queue;
        }

        protected override void QueueTask(Task task)
        {
            lock (mLock)
            {
                ThrowIfDisposed();
                mTasks.Enqueue(task);
            }
            NotifyNewWork();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!mIsWorkerThread.Value)
                return false;

            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;

            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (mLock)
            {
                if (!mTasks.Contains(task))
                    return false;

                var rest = mTasks.Where(t => t != task).ToArray();
                mTasks.Clear();
                foreach (var t in rest)
                    mTasks.Enqueue(t);
                return true;
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (mLock)
            {
                return mTasks.ToArray();
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                if (mIsDisposed)
                    return;

                mIsDisposed = true;
                Monitor.PulseAll(mLock);
            }
        }

        private void ThrowIfDisposed()
        {
            if (mIsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private void NotifyNewWork()
        {
            lock (mLock)
            {
                if (mThreads != null)
                {
                    Monitor.Pulse(mLock);
                    return;
                }

                if (mRunningWorkersCount < mConcurrencyLevel)
                {
                    ++mRunningWorkersCount;
                    Task.Factory.StartNew(RunOnTargetScheduler, CancellationToken.None, TaskCreationOptions.None, mTargetScheduler);
                }
            }
        }

        /// <summary>
        /// The next task: first this scheduler's own, then the queues by priority. Call under the
        /// lock.
        /// </summary>
        private bool TryTakeNext(out Action run)
        {
            if (mTasks.Count > 0)
            {
                var task = mTasks.Dequeue();
                run = () => TryExecuteTask(task);
                return true;
            }

            foreach (var queue in mQueues)
            {
                if (queue.Tasks.Count > 0)
                {
                    var task = queue.Tasks.Dequeue();
                    run = () => queue.Execute(task);
                    return true;
                }
            }

            run = null;
            return false;
        }

        private void RunOnOwnThread()
        {
            mIsWorkerThread.Value = true;
            while (true)
            {
                Action run;
                lock (mLock)
                {
                    while (!TryTakeNext(out run))
                    {
                        if (mIsDisposed)
                            return;
                        Monitor.Wait(mLock);
                    }
                }

                run();
            }
        }

        private void RunOnTargetScheduler()
        {
            mIsWorkerThread.Value = true;
            try
            {
                while (true)
                {
                    Action run;
                    lock (mLock)
                    {
                        if (!TryTakeNext(out run))
                        {
                            --mRunningWorkersCount;
                            return;
                        }
                    }

                    run();
                }
            }
            finally
            {
                mIsWorkerThread.Value = false;
            }
        }

        /// <summary>
        /// One priority queue; its tasks are taken and run by the owning scheduler.
        /// </summary>
        private sealed class PriorityQueue : TaskScheduler
        {
            private readonly QueuedTaskScheduler mOwner;

            public PriorityQueue(QueuedTaskScheduler owner, int priority)
            {
                mOwner = owner;
                Priority = priority;
                Tasks = new Queue<Task>();
            }

            public int Priority { get; private set; }

            public Queue<Task> Tasks { get; private set; }

            public override int MaximumConcurrencyLevel
            {
                get { return mOwner.MaximumConcurrencyLevel; }
            }

            public void Execute(Task task)
            {
                TryExecuteTask(task);
            }

            protected override void QueueTask(Task task)
            {
                lock (mOwner.mLock)
                {
                    mOwner.ThrowIfDisposed();
                    Tasks.Enqueue(task);
                }
                mOwner.NotifyNewWork();
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                if (!mOwner.mIsWorkerThread.Value)
                    return false;

                if (taskWasPreviouslyQueued)
                    return false;

                return TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                lock (mOwner.mLock)
                {
                    return Tasks.ToArray();
                }
            }
        }
    }
}
