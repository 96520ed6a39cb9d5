using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// Wraps the retrieving procedure of <see cref="TaskScheduler"/> from the <see cref="SynchronizationContext"/>.
    /// </summary>
    public static class TaskSchedulerService
    {
        /// <summary>
        /// Returns the <see cref="TaskScheduler"/> from current <see cref="SynchronizationContext"/>.
        /// </summary>
        public static TaskScheduler GetSchedulerFromCurrentSynchronizationContext()
        {
            // With no context, as on pool threads, falls back to the default scheduler, since
            // FromCurrentSynchronizationContext throws then.
            return SynchronizationContext.Current == null ? TaskScheduler.Default : TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
