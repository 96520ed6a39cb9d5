/*
 * Event data classes recorded by the feedback entities; each carries the item guid plus the guids,
 * author, time or status needed to describe the change. They only hold values, which the entity
 * code fills in when a comment, reply or context is added or a comment's status changes.
 */
using System;

namespace Connecter
{
    /// <summary>
    /// Recorded by ChangeStatus only when the status differs; User is whoever made the change, not
    /// the comment's author.
    /// </summary>
    public class ItemFeedbackCommentStatusChangedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid CommentGuid { get; set; }
        public Connecter.Components.Feedback.FeedbackAuthor User { get; set; }
        public Connecter.Components.Feedback.CommentStatus Status { get; set; }

        public ItemFeedbackCommentStatusChangedWorkspaceEvent()
        {
        }

        public ItemFeedbackCommentStatusChangedWorkspaceEvent(Guid itemGuid, Guid commentGuid, Connecter.Components.Feedback.FeedbackAuthor user, Connecter.Components.Feedback.CommentStatus status)
        {
            ItemGuid = itemGuid;
            CommentGuid = commentGuid;
            User = user;
            Status = status;
        }
    }

    /// <summary>
    /// Timestamp and Author are the comment's own, as FromComment passes them from the comment.
    /// </summary>
    public class ItemFeedbackCommentAddedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid CommentGuid { get; set; }
        /// <summary>
        /// ContextGuid is the guid of the feedback context entity the comment belongs to.
        /// </summary>
        public Guid ContextGuid { get; set; }
        public DateTime Timestamp { get; set; }
        public Connecter.Components.Feedback.FeedbackAuthor Author { get; set; }

        public ItemFeedbackCommentAddedWorkspaceEvent(Guid itemGuid, Guid commentGuid, Guid contextGuid, DateTime timestamp, Connecter.Components.Feedback.FeedbackAuthor author)
        {
            ItemGuid = itemGuid;
            CommentGuid = commentGuid;
            ContextGuid = contextGuid;
            Timestamp = timestamp;
            Author = author;
        }
    }

    /// <summary>
    /// Raised for each reply added. Timestamp and Author are filled from the reply by
    /// FromReply.
    /// </summary>
    public class ItemFeedbackCommentReplyAddedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid ReplyGuid { get; set; }
        /// <summary>
        /// CommentGuid is the guid of the parent comment entity.
        /// </summary>
        public Guid CommentGuid { get; set; }
        public DateTime Timestamp { get; set; }
        public Connecter.Components.Feedback.FeedbackAuthor Author { get; set; }

        public ItemFeedbackCommentReplyAddedWorkspaceEvent(Guid itemGuid, Guid replyGuid, Guid commentGuid, DateTime timestamp, Connecter.Components.Feedback.FeedbackAuthor author)
        {
            ItemGuid = itemGuid;
            ReplyGuid = replyGuid;
            CommentGuid = commentGuid;
            Timestamp = timestamp;
            Author = author;
        }
    }

    public class ItemFeedbackContextAddedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid ContextGuid { get; set; }
        /// <summary>
        /// Type is passed separately from the entity; CreateNewForFeedbackContext supplies the same
        /// type it stored on the entity.
        /// </summary>
        public Connecter.Components.Feedback.FeedbackContextType Type { get; set; }

        public ItemFeedbackContextAddedWorkspaceEvent(Guid itemGuid, Guid contextGuid, Connecter.Components.Feedback.FeedbackContextType type)
        {
            ItemGuid = itemGuid;
            ContextGuid = contextGuid;
            Type = type;
        }

        public static ItemFeedbackContextAddedWorkspaceEvent ForEntity(Guid itemGuid, Connecter.Components.Feedback.FeedbackContextType type, Connecter.Components.Feedback.ItemFeedbackContextEntity entity)
        {
            // Only the entity's guid is read here; ItemID and the serialized context are not part
            // of the event.
            return new ItemFeedbackContextAddedWorkspaceEvent(itemGuid, entity.Guid, type);
        }
    }
}
