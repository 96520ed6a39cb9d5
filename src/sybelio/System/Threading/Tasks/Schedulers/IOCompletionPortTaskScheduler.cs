namespace System.Threading.Tasks.Schedulers
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    /// <summary>
    /// Runs tasks on numAvailableThreads threads of its own, of which at most maxConcurrencyLevel
    /// run a task at the same time.
    /// </summary>
    public class IOCompletionPortTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> mTasks = new BlockingCollection<Task>();
        private readonly SemaphoreSlim mRunningSlots;
        private readonly int mMaxConcurrencyLevel;
        private readonly ThreadLocal<bool> mIsSchedulerThread = new ThreadLocal<bool>();

        public IOCompletionPortTaskScheduler(int maxConcurrencyLevel, int numAvailableThreads)
        {
            if (maxConcurrencyLevel < 1)
                throw new ArgumentOutOfRangeException(nameof(maxConcurrencyLevel));
            if (numAvailableThreads < 1)
                throw new ArgumentOutOfRangeException(nameof(numAvailableThreads));

            mMaxConcurrencyLevel = maxConcurrencyLevel;
            mRunningSlots = new SemaphoreSlim(maxConcurrencyLevel, maxConcurrencyLevel);

            for (int i = 0; i < numAvailableThreads; i++)
            {
                new Thread(Run) { IsBackground = true, Name = "IOCompletionPortTaskScheduler thread " + i }.Start();
            }
        }

        public override int MaximumConcurrencyLevel
        {
            get { return mMaxConcurrencyLevel; }
        }

        public void Dispose()
        {
            mTasks.CompleteAdding();
        }

        protected override void QueueTask(Task task)
        {
            mTasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only a thread of this scheduler, which already holds a slot, may run a task inline.
            return !taskWasPreviouslyQueued && mIsSchedulerThread.Value && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return mTasks.ToArray();
        }

        private void Run()
        {
            mIsSchedulerThread.Value = true;
            foreach (var task in mTasks.GetConsumingEnumerable())
            {
                mRunningSlots.Wait();
                try
                {
                    TryExecuteTask(task);
                }
                finally
                {
                    mRunningSlots.Release();
                }
            }
        }
    }
}
