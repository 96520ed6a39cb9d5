/*
 * Context source whose target file is resolved through the FeedbackTarget;
 * FeedbackContextSource.Entity holds one shared instance.
 */
namespace Connecter.Components.Feedback
{
    public class EntityFeedbackContextSource : FeedbackContextSource
    {
        public override FeedbackContextSourceType Type
        {
            get { return FeedbackContextSourceType.Entity; }
        }

        public EntityFeedbackContextSource() { }
    }
}
