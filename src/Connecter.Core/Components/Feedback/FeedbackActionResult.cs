/*
 * Result of a feedback action: success, or the target entity was not found.
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackActionResult
    {
        Success = 0,
        ActionTargetEntityNotFound = 1
    }
}
