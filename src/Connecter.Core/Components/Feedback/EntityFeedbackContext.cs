/*
 * Feedback context for comments on a stored entity; it carries nothing beyond the base ID, Guid
 * and the shared entity source.
 */
using System;

namespace Connecter.Components.Feedback
{
    public class EntityFeedbackContext : FeedbackContextBase
    {
        public static EntityFeedbackContext Create()
        {
            return new EntityFeedbackContext(0, GuidGenerator.NewGuid(), FeedbackContextSource.Entity);
        }

        public override FeedbackContextType Type
        {
            get { return FeedbackContextType.Entity; }
        }

        public EntityFeedbackContext(long id, Guid guid, FeedbackContextSource contextSource)
            : base(id, guid, contextSource)
        {
        }
    }
}
