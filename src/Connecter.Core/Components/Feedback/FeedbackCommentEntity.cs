/*
 * Maps a FeedbackComment onto a storable comment entity that belongs to an item's feedback
 * context, together with its connecter path entities and reply entities. FromComment builds the
 * whole tree in one pass: markups become a JSON string, each connecter path becomes a
 * FeedbackCommentConnecterPathEntity that points back at the comment, and each reply goes through
 * AddReply. The overrides give the base class the concrete connecter path, reply and
 * status-changed event types it needs when the comment is later updated or its status changes.
 */
using Connecter.Components.InterUserMessaging;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackCommentEntity : FeedbackCommentEntityBase<FeedbackReplyEntity, FeedbackCommentConnecterPathEntity>
    {
        public ItemFeedbackContextEntity FeedbackContext { get; set; }

        public FeedbackCommentEntity() { }

        public FeedbackCommentEntity(ItemFeedbackContextEntity feedbackContext, long id, Guid guid, FeedbackAuthor author, string text, string markups, DateTime timestamp, CommentStatus status)
        {
            ID = id;
            Guid = guid;
            FeedbackContext = feedbackContext;
            Author = author;
            Text = text;
            Markups = markups;
            Timestamp = timestamp;
            Status = status;
        }

        /// <summary>
        /// FromReply records a reply-added event on the new reply entity, so every reply passed
        /// here, old or new, produces such an event.
        /// </summary>
        public override FeedbackReplyEntity AddReply(Guid itemGuid, FeedbackReply reply)
        {
            var replyEntity = FeedbackReplyEntity.FromReply(itemGuid, this, reply);
            Replies.Add(replyEntity);
            return replyEntity;
        }

        protected override IWorkspaceEvent CreateFeedbackCommentStatusChangedEvent(Guid itemGuid, CommentStatus status, FeedbackAuthor updater)
        {
            return new ItemFeedbackCommentStatusChangedWorkspaceEvent(itemGuid, Guid, updater, status);
        }

        protected override FeedbackCommentConnecterPathEntity CreateFeedackContextEntity(FeedbackConnecterPath path)
        {
            return FeedbackCommentConnecterPathEntity.FromFeedbackConnecterPath(this, path);
        }

        public static FeedbackCommentEntity FromComment(Guid itemGuid, ItemFeedbackContextEntity feedbackContext, FeedbackComment comment)
        {
            var commentEntity = new FeedbackCommentEntity(feedbackContext, comment.ID, comment.Guid, comment.Author, comment.Text, JSONSerializer.Instance.SerializeToString(comment.Markups), comment.Timestamp, comment.Status);
            // Connecter paths are converted after the constructor so each one can reference the
            // finished comment entity as its owner.
            commentEntity.ConnecterPaths.AddRange(comment.ConnecterPaths.Select(p => FeedbackCommentConnecterPathEntity.FromFeedbackConnecterPath(commentEntity, p)));

            foreach (var reply in comment.Replies)
            {
                commentEntity.AddReply(itemGuid, reply);
            }

            // The comment-added event is recorded on the comment itself and after the replies,
            // whose events sit on the individual reply entities.
            commentEntity.AddEvent(new ItemFeedbackCommentAddedWorkspaceEvent(itemGuid, comment.Guid, feedbackContext.Guid, comment.Timestamp, comment.Author));

            return commentEntity;
        }
    }

    public class FeedbackCommentConnecterPathEntity : FeedbackConnecterPathEntity
    {
        public FeedbackCommentEntity Comment { get; set; }

        public static FeedbackCommentConnecterPathEntity FromFeedbackConnecterPath(FeedbackCommentEntity comment, FeedbackConnecterPath path)
        {
            // The path's ID is copied unchanged, so a path with ID 0 still counts as new when the
            // base Update sorts stored paths from new ones.
            return new FeedbackCommentConnecterPathEntity
            {
                ID = path.ID,
                Comment = comment,
                Type = path.ConnecterPathMessage.Type,
                ConnecterPath = SerializeConnecterPath(path.ConnecterPathMessage),
            };
        }
    }
}
