using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace sybelio.Threading
{
    /// <summary>
    /// A task scheduler that executes tasks on a single thread.
    /// </summary>
    public class SingleThreadTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// The thread running the calls scheduled by this scheduler.
        /// </summary>
        private readonly System.Threading.Thread mThread;

        /// <summary>
        /// A collection containing all tasks that still haven't finished executing.
        /// </summary>
        private BlockingCollection<Task> mTasks;

        /// <summary>
        /// Gets the thread id.
        /// </summary>
        public int ThreadId
        {
            // Callers can compare this with the current thread's id to know whether they run on
            // the scheduler's thread.
            get { return mThread.ManagedThreadId; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleThreadTaskScheduler" /> class.
        /// </summary>
        public SingleThreadTaskScheduler()
            : this("SingleThreadTaskScheduler's thread")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleThreadTaskScheduler" /> class.
        /// </summary>
        /// <param name="threadName">Name of the thread.</param>
        public SingleThreadTaskScheduler(string threadName)
        {
            // The ConcurrentQueue backing keeps tasks in FIFO order. The collection is unbounded,
            // so adding does not block.
            mTasks = new BlockingCollection<Task>(new ConcurrentQueue<Task>());
            mThread = new System.Threading.Thread(DispatchLoop);
            // The thread blocks while the queue is empty for as long as the process lives. As a
            // background thread it lets the process exit, dropping tasks still queued.
            mThread.IsBackground = true;
            mThread.Name = threadName;
            // Each instance starts its own thread in the constructor.
            mThread.Start();
        }

        /// <summary>
        /// For debugging purpose only, gets all the scheduled tasks.
        /// </summary>
        /// <returns>
        /// An enumerable containing the stored tasks.
        /// </returns>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // ToArray returns a snapshot, so later queueing does not change the result.
            return mTasks.ToArray();
        }

        /// <summary>
        /// Queues a <see cref="Task" /> to be executed.
        /// </summary>
        /// <param name="task">The task to be queued.</param>
        protected override void QueueTask(Task task)
        {
            mTasks.TryAdd(task);
        }

        /// <summary>
        /// Executes a given task inline when called from the scheduler's own thread.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">if set to <c>true</c> the task was previously
        /// queued.</param>
        /// <returns>
        /// A value indicating whether the task was executed inline.
        /// </returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining happens only on the scheduler's own thread. Elsewhere it returns false and
            // the task waits in the queue, so all tasks run on the one thread.
            return System.Threading.Thread.CurrentThread.ManagedThreadId == mThread.ManagedThreadId
                && TryExecuteTask(task);
        }

        /// <summary>
        /// Gets the maximum degree of parallelism.
        /// </summary>
        /// <returns>
        /// The maximum degree of parallelism, which is set to 1.
        /// </returns>
        public override int MaximumConcurrencyLevel
        {
            get
            {
                // Tells TPL consumers such as Parallel loops to expect at most one task running at
                // a time.
                return 1;
            }
        }

        /// <summary>
        /// The code run by a dedicated thread.
        /// </summary>
        private void DispatchLoop()
        {
            // this call will be blocked if there are no more tasks
            foreach (Task current in mTasks.GetConsumingEnumerable())
            {
                // A task inlined earlier is still dequeued here. TryExecuteTask then returns false
                // and does not run it twice. Task exceptions are stored in the task, so the loop
                // keeps running.
                TryExecuteTask(current);
            }
        }
    }
}
