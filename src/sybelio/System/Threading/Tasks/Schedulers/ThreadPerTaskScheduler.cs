namespace System.Threading.Tasks.Schedulers
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A scheduler that will create a new thread to execute each task.
    /// </summary>
    public class ThreadPerTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// For debugging purpose only, gets all the running tasks, not used
        /// as this scheduler doesn't keep track of the tasks being executed.
        /// </summary>
        /// <returns>
        /// An empty enumerable.
        /// </returns>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Tasks are not tracked, so debuggers see no scheduled tasks.
            return Enumerable.Empty<Task>();
        }

        /// <summary>
        /// Queues a <see cref="Task" />, to be executed by a new thread.
        /// </summary>
        /// <param name="task">The task to be queued.</param>
        protected override void QueueTask(Task task)
        {
            // Each task gets a new, unpooled thread. Blocking tasks then never starve the thread
            // pool. The background flag lets the process exit while tasks still run.
            new Thread(() => TryExecuteTask(task)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Executes a given task inline.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">if set to <c>true</c> the task was previously
        /// queued.</param>
        /// <returns>
        /// A value indicating whether the task was executed inline.
        /// </returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Unlike SingleThreadTaskScheduler, tasks may be inlined on any calling thread.
            return TryExecuteTask(task);
        }
    }
}
