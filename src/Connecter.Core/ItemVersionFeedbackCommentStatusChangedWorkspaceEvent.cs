/*
 * A workspace event recording that a comment on an item version changed status. It carries the
 * version and comment guids, the author, the time and the new status.
 */
using System;

namespace Connecter
{
    public class ItemVersionFeedbackCommentStatusChangedWorkspaceEvent : IWorkspaceEvent
    {
        public const string ActivityName = "ItemVersionFeedbackCommentStatusChanged";
        public Guid VersionGuid { get; set; }
        public Guid CommentGuid { get; set; }
        public Components.Feedback.FeedbackAuthor User { get; set; }
        public DateTime Timestamp { get; set; }
        public Components.Feedback.CommentStatus Status { get; set; }

        /// <summary>
        /// All properties keep their default values here, so they must be set afterward through the
        /// public setters.
        /// </summary>
        public ItemVersionFeedbackCommentStatusChangedWorkspaceEvent() {
        }
        public ItemVersionFeedbackCommentStatusChangedWorkspaceEvent(Guid versionGuid, Guid commentGuid, Components.Feedback.FeedbackAuthor user, DateTime timestamp, Components.Feedback.CommentStatus status)
        {
            VersionGuid = versionGuid;
            CommentGuid = commentGuid;
            User = user;
            Status = status;
            Timestamp = timestamp;
        }
    }
}
