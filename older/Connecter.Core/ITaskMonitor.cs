/*
 * Non-generic task monitor exposing a CancellationToken, attaching to a Task, cancelling it and
 * returning an ITaskContinuation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
	public interface ITaskMonitor
    {
        CancellationToken CancellationToken { get; }

        ITaskMonitor AttachTo(Task task);

        void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None);

        ITaskContinuation CaptureContext();
    }
}
