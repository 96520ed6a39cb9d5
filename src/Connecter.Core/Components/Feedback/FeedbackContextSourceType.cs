/*
 * Source of a feedback context: none, an entity, or an external asset.
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackContextSourceType
    {
        None = 0,
        Entity = 1,
        ExternalAsset = 2
    }
}
