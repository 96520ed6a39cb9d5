/*
 * Workspace event recording that a reply was added to a version feedback comment. It carries the
 * version, reply and comment Guids plus the reply's timestamp and author.
 */
using System;

namespace Connecter
{
	public class ItemVersionFeedbackCommentReplyAddedWorkspaceEvent : IWorkspaceEvent
	{
		/// <summary>
		/// Fixed activity name string for this kind of event; it differs from the comment-added
		/// name.
		/// </summary>
		public const string ActivityName = "ItemVersionFeedbackCommentReplyAdded";

		public Guid VersionGuid
		{
			get;
			set;
		}

		public Guid ReplyGuid
		{
			get;
			set;
		}

		public Guid CommentGuid
		{
			get;
			set;
		}

		public DateTime Timestamp
		{
			get;
			set;
		}

		public Components.Feedback.FeedbackAuthor Author
		{
			get;
			set;
		}

		public ItemVersionFeedbackCommentReplyAddedWorkspaceEvent(Guid versionGuid, Guid replyGuid, Guid commentGuid, DateTime timestamp, Components.Feedback.FeedbackAuthor author)
		{
			VersionGuid = versionGuid;
			ReplyGuid = replyGuid;
			CommentGuid = commentGuid;
			Timestamp = timestamp;
			Author = author;
		}
	}
}
