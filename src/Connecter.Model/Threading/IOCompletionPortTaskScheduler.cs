using System.Collections.Concurrent;
using System.Collections.Generic;

namespace System.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Runs tasks on a fixed set of dedicated background threads, of which at most
    /// maxConcurrencyLevel run a task at the same time (the way an I/O completion port releases
    /// its waiting threads). Written in managed code so it runs wherever the program does.
    /// </summary>
    public sealed class IOCompletionPortTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> mTasks = new BlockingCollection<Task>();
        private readonly SemaphoreSlim mConcurrency;
        private readonly int mMaxConcurrencyLevel;
        private readonly Thread[] mThreads;

        public IOCompletionPortTaskScheduler(int maxConcurrencyLevel, int numAvailableThreads)
        {
            if (maxConcurrencyLevel < 1)
                throw new ArgumentOutOfRangeException(nameof(maxConcurrencyLevel));
            if (numAvailableThreads < 1)
                throw new ArgumentOutOfRangeException(nameof(numAvailableThreads));

            mMaxConcurrencyLevel = maxConcurrencyLevel;
            mConcurrency = new SemaphoreSlim(maxConcurrencyLevel, maxConcurrencyLevel);

            mThreads = new Thread[numAvailableThreads];
            for (int i = 0; i < numAvailableThreads; i++)
            {
                mThreads[i] = new Thread(RunTasks) { IsBackground = true, Name = "IOCompletionPortTaskScheduler" };
                mThreads[i].Start();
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
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return mTasks.ToArray();
        }

        private void RunTasks()
        {
            foreach (var task in mTasks.GetConsumingEnumerable())
            {
                mConcurrency.Wait();
                try
                {
                    TryExecuteTask(task);
                }
                finally
                {
                    mConcurrency.Release();
                }
            }
        }
    }
}
