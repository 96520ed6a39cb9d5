/*
 * Adds to the read-only provider the ability to add and delete item feedback contexts, and to
 * delete comment and reply path entities.
 */
using Connecter.DataAccess;

namespace Connecter.Components.Feedback
{
    public interface IItemFeedbackContextsDataProvider : IReadOnlyItemFeedbackContextsDataProvider
    {
        void Add(ItemFeedbackContextEntity entity);

        void Delete(ItemFeedbackContextEntity entity);

        void Delete(FeedbackReplyConnecterPathEntity entity);

        void Delete(FeedbackCommentConnecterPathEntity entity);
    }
}
