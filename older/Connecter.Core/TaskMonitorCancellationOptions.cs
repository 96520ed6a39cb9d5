/*
 * Options for ITaskMonitor.CancelTask; None is zero and the parameter's default.
 */
namespace Connecter
{
    public enum TaskMonitorCancellationOptions 
    {
        None = 0,

        CancelContinuations
    }
}
