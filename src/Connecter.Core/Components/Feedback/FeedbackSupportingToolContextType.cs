/*
 * Context a supporting feedback tool works on: an item, a file or a version.
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackSupportingToolContextType
    {
        Item,
        File,
        ItemVersion
    }
}
