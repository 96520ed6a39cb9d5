/*
 * Feedback context entity tied to one item by ItemID, whose comments are FeedbackCommentEntity
 * instances. CreateNewForFeedbackContext builds the entity from a context object and records a
 * context-added event; CreateFeedbackContext turns the entity back into a context plus its
 * comments; PrepareForDeletion only records a context-removed event and removes nothing itself.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class ItemFeedbackContextEntity : FeedbackContextEntityBase<FeedbackCommentEntity>
    {
        public long ItemID { get; set; }

        public ItemFeedbackContextEntity()
        {
        }

        public static ItemFeedbackContextEntity CreateNewForFeedbackContext(long itemID, Guid itemGuid, IFeedbackContext context)
        {
            // Guid and type come from the context object, so the columns match the serialized
            // JSON.
            var entity = new ItemFeedbackContextEntity(
                itemID,
                context.Guid,
                context.Type,
                SerializeContext(context));

            entity.AddEvent(ItemFeedbackContextAddedWorkspaceEvent.ForEntity(itemGuid, context.Type, entity));

            return entity;
        }

        private ItemFeedbackContextEntity(long itemID, Guid guid, FeedbackContextType type, string context)
        {
            ItemID = itemID;
            Guid = guid;
            Type = type;
            Context = context;
        }

        public CreateFeedbackContextFromEntityResult CreateFeedbackContext()
        {
            // The context is deserialized once and the same instance is handed to every converted
            // comment.
            var context = ToFeedbackContext();
            var comments = new List<FeedbackComment>();
            foreach (var comment in Comments)
            {
                comments.Add(FeedbackComment.FromEntity(context, comment));
            }

            return new CreateFeedbackContextFromEntityResult(context, comments);
        }

        public void PrepareForDeletion(Guid itemGuid)
        {
            AddEvent(ItemFeedbackContextRemovedWorkspaceEvent.ForEntity(itemGuid, Type, this));
        }

        protected override IEnumerable<FeedbackConnecterPathEntity> EnumerateAllConnecterPaths()
        {
            // Collects the paths of the comments and of their replies; Union also drops any entity
            // that appears twice, comparing by reference since these entity types override no
            // equality.
            return Comments.SelectMany(c => c.ConnecterPaths).Cast<FeedbackConnecterPathEntity>()
                .Union(Comments.SelectMany(c => c.Replies.SelectMany(r => r.ConnecterPaths)).Cast<FeedbackConnecterPathEntity>());
        }
    }

    public class CreateFeedbackContextFromEntityResult
    {
        public IFeedbackContext Context { get; private set; }
        public IEnumerable<FeedbackComment> Comments { get; private set; }

        public CreateFeedbackContextFromEntityResult(IFeedbackContext context, IEnumerable<FeedbackComment> comments)
        {
            Context = context;
            Comments = comments;
        }
    }
}
