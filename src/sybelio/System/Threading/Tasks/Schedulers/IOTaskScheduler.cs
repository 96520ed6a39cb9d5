namespace System.Threading.Tasks.Schedulers
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// For tasks that mostly wait on the disk (image and preview reads): each task runs on a
    /// thread-pool thread as soon as it is queued, with no limit of its own.
    /// </summary>
    public class IOTaskScheduler : TaskScheduler
    {
        protected override void QueueTask(Task task)
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ => TryExecuteTask(task), null);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // A queued task is already handed to the pool and cannot be taken back.
            return !taskWasPreviouslyQueued && TryExecuteTask(task);
        }

        /// <summary>
        /// Tasks are not kept once handed to the pool.
        /// </summary>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }
    }
}
