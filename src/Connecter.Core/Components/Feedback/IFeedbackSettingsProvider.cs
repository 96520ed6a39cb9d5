/*
 * Gets and sets the stored feedback settings object.
 */
namespace Connecter.Components.Feedback
{
    public interface IFeedbackSettingsProvider
    {
        FeedbackSettings FeedbackSettings
        {
            get;
            set;
        }
    }
}
