/*
 * Runs tasks on the application dispatcher: queued tasks are posted through BeginInvoke, and a
 * task runs inline only when the caller is already on the dispatcher thread.
 */
using System.Threading.Tasks;

namespace Connecter.Services {
    internal class DispatcherTaskScheduler : TaskScheduler {
        private readonly IDispatcherService mDispatcherService;
        public DispatcherTaskScheduler(IDispatcherService dispatcher) {
            mDispatcherService = dispatcher;
        }
        protected override void QueueTask(Task task) {
            mDispatcherService.BeginInvoke(() => TryExecuteTask(task));
        }
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
            // Returning false off the dispatcher thread makes the task wait for its posted
            // dispatcher run.
            if (!mDispatcherService.IsApplicationDispatcherThread()) {
                return false;
            }
            return TryExecuteTask(task);
        }
        public override int MaximumConcurrencyLevel {
            get { return 1; }
        }
        /// <summary>
        /// Null tells the task framework that scheduled tasks cannot be listed.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks() {
            return null;
        }
    }
}
