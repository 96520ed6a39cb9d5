/*
 * Monitor for a Task<TResult>: AttachTo takes the task, CancelTask cancels it with an option, and
 * CaptureContext returns an ITaskContinuation<TResult>.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
	public interface ITaskMonitor<TResult>
	{
		CancellationToken CancellationToken { get; }
        
    	ITaskMonitor<TResult> AttachTo(Task<TResult> task);

        void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None);

        ITaskContinuation<TResult> CaptureContext();
	}
}
