using System.Threading.Tasks;

namespace Connecter.Services
{
	/// <summary>
	/// https://blogs.msdn.microsoft.com/pfxteam/2011/09/25/task-schedulers-and-synchronization-contexts/
	/// </summary>
	/// <seealso cref="System.Threading.Tasks.TaskScheduler" />
	internal class DispatcherTaskScheduler : TaskScheduler
	{
		private readonly IDispatcherService mDispatcherService;

		public DispatcherTaskScheduler( IDispatcherService dispatcher )
		{
			this.mDispatcherService = dispatcher;
		}

		protected override void QueueTask( Task task )
		{
			// BeginInvoke uses Normal priority, so a task queued from the UI thread executes
			// inside this call.
			this.mDispatcherService.BeginInvoke( () => base.TryExecuteTask( task ) );
		}

		protected override bool TryExecuteTaskInline( Task task, bool taskWasPreviouslyQueued )
		{
			// Refusing to inline off the UI thread keeps every task on it.
			if( !this.mDispatcherService.IsApplicationDispatcherThread() )
			{
				return false;
			}

			return base.TryExecuteTask( task );
		}

		public override int MaximumConcurrencyLevel
		{
			get
			{
				return 1;
			}
		}

		protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks()
		{
			//we are not currently using this to schedule anything, we just use it to submit
			//our TaskFactory through to the designated DispatcherService.
			return null;
		}
	}
}
