/*
 * Supplies two separate QueuedTaskSchedulers, one for reader tasks and one for writer tasks, each
 * capping its own concurrency. Readers and writers do not exclude each other here; each group is
 * only limited in number. With useDefaultThreadPool the schedulers run work on
 * TaskScheduler.Default, otherwise on their own dedicated threads.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

namespace Connecter.Threading
{
    public class MultipleReadersAndWritersTaskSchedulerPair : IReadersWritersTaskSchedulerPair, IDisposable
    {
        public TaskScheduler WritersTaskScheduler { get; private set; }
        public TaskScheduler ReadersTaskScheduler { get; private set; }
        private bool mIsDisposed = false;

        public MultipleReadersAndWritersTaskSchedulerPair(int maxConcurrentReadersCount, int maxConcurrentWritersCount, bool useDefaultThreadPool)
        {
            if (useDefaultThreadPool)
            {
                this.ReadersTaskScheduler = new QueuedTaskScheduler(TaskScheduler.Default, maxConcurrentReadersCount);
                this.WritersTaskScheduler = new QueuedTaskScheduler(TaskScheduler.Default, maxConcurrentWritersCount);
            }
            else
            {
                this.ReadersTaskScheduler = new QueuedTaskScheduler(maxConcurrentReadersCount);
                this.WritersTaskScheduler = new QueuedTaskScheduler(maxConcurrentWritersCount);
            }
        }

        /// <summary>
        /// Disposes both schedulers; only the first call does anything.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
                return;
            mIsDisposed = true;
            (this.WritersTaskScheduler as IDisposable)?.Dispose();
            (this.ReadersTaskScheduler as IDisposable)?.Dispose();
        }
    }
}
