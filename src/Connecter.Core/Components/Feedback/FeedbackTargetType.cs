/*
 * Feedback target kind: an item (0) or an item version (1).
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackTargetType
    {
        Item = 0,
        ItemVersion = 1
    }
}
