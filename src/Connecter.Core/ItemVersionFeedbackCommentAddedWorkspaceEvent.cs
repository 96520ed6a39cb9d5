/*
 * Workspace event recording that a comment was added to a feedback context on an item version. It
 * carries the version, comment and context Guids plus the comment's timestamp and author.
 */
using System;

namespace Connecter
{
	public class ItemVersionFeedbackCommentAddedWorkspaceEvent : IWorkspaceEvent
	{
		/// <summary>
		/// Fixed activity name string for this kind of event.
		/// </summary>
		public const string ActivityName = "ItemVersionFeedbackCommentAdded";

		public Guid VersionGuid
		{
			get;
			set;
		}

		public Guid CommentGuid
		{
			get;
			set;
		}

		public Guid ContextGuid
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

		public ItemVersionFeedbackCommentAddedWorkspaceEvent(Guid versionGuid, Guid commentGuid, Guid contextGuid, DateTime timestamp, Components.Feedback.FeedbackAuthor author)
		{
			VersionGuid = versionGuid;
			CommentGuid = commentGuid;
			ContextGuid = contextGuid;
			Timestamp = timestamp;
			Author = author;
		}
	}
}
