/*
 * Classifies an action's Status: HasFinishedExecution counts only Successful and Failed, while
 * HasFinishedExecutionOrIsCancelled also counts Cancelled; NotRunning and any other status give
 * false from both.
 */
namespace Connecter
{
    public static class IActionWithExecutionStatusExtensions
    {
        public static bool HasFinishedExecution(this IActionWithExecutionStatusBase action)
        {
            return action.Status == ActionExecutionStatus.Successful || action.Status == ActionExecutionStatus.Failed;
        }

        public static bool HasFinishedExecutionOrIsCancelled(this IActionWithExecutionStatusBase action)
        {
            return action.Status == ActionExecutionStatus.Successful 
                || action.Status == ActionExecutionStatus.Cancelled 
                || action.Status == ActionExecutionStatus.Failed;
        }
    }
}
