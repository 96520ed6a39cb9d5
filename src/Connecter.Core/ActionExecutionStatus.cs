/*
 * Lifecycle states of an action, with fixed values from NotRunning 0 to Failed 4.
 */
namespace Connecter
{
    public enum ActionExecutionStatus
    {
        NotRunning = 0,
        Running = 1,
        Cancelled = 2,
        Successful = 3,
        Failed = 4,
    }
}
