/*
 * What a feedback context refers to; None (0) is the default.
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackContextType
    {
        None = 0,
        Entity = 1,
        ExternalImage = 2,
        SceneState = 3,
        VideoFrame = 4,
    }
}
