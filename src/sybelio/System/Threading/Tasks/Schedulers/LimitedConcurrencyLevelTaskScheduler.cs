namespace System.Threading.Tasks.Schedulers
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Runs tasks on the thread pool with at most the given number of them running at once; the
    /// rest wait in order of arrival. With a level of 1 the tasks run one after another.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        [ThreadStatic]
        private static bool sCurrentThreadIsProcessingItems;

        private readonly LinkedList<Task> mTasks = new LinkedList<Task>();
        private readonly int mMaxDegreeOfParallelism;
        private int mRunningWorkersCount;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));

            mMaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return mMaxDegreeOfParallelism; }
        }

        protected sealed override void QueueTask(Task task)
        {
            lock (mTasks)
            {
                mTasks.AddLast(task);
                if (mRunningWorkersCount < mMaxDegreeOfParallelism)
                {
                    ++mRunningWorkersCount;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
                }
            }
        }

        /// <summary>
        /// A worker takes tasks until the queue is empty, then ends and frees its slot.
        /// </summary>
        private void RunQueuedTasks()
        {
            sCurrentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task item;
                    lock (mTasks)
                    {
                        if (mTasks.Count == 0)
                        {
                            --mRunningWorkersCount;
                            break;
                        }

                        item = mTasks.First.Value;
                        mTasks.RemoveFirst();
                    }

                    TryExecuteTask(item);
                }
            }
            finally
            {
                sCurrentThreadIsProcessingItems = false;
            }
        }

        /// <summary>
        /// Only a thread already running one of this scheduler's tasks may run another inline, so
        /// the limit holds.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!sCurrentThreadIsProcessingItems)
                return false;

            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;

            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (mTasks)
            {
                return mTasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (mTasks)
            {
                return mTasks.ToArray();
            }
        }
    }
}
