/*
 * Persisted form of a feedback comment on an item version, with its replies and connecter paths,
 * built from a FeedbackComment by FromComment. Building it records workspace events: a reply-added
 * event on each reply entity, then a comment-added event on the comment itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
	public class VersionFeedbackCommentEntity : FeedbackCommentEntityBase<VersionFeedbackReplyEntity, VersionFeedbackCommentConnecterPathEntity>
	{
		public static VersionFeedbackCommentEntity FromComment(Guid versionGuid, VersionFeedbackContextEntity feedbackContext, FeedbackComment comment)
		{
			// Markups are kept as a JSON string rather than as objects, so the entity stores only
			// text.
			VersionFeedbackCommentEntity commentEntity = new VersionFeedbackCommentEntity
			(
				feedbackContext,
				comment.ID,
				comment.Guid,
				comment.Author,
				comment.Text,
				JSONSerializer.Instance.SerializeToString(comment.Markups),
				comment.Timestamp,
				comment.Status
			);
			// The comment entity is created before its paths because each path entity takes it as
			// its back-reference.
			commentEntity.ConnecterPaths.AddRange
			(
				comment.ConnecterPaths
				.Select(p => VersionFeedbackCommentConnecterPathEntity.FromFeedbackConnecterPath(commentEntity, p))
			);
			foreach (FeedbackReply reply in comment.Replies)
			{
				commentEntity.AddReply(versionGuid, reply);
			}
			// The event takes its timestamp and author from the incoming comment, not from the
			// current time.
			commentEntity.AddEvent(new ItemVersionFeedbackCommentAddedWorkspaceEvent(versionGuid, comment.Guid, feedbackContext.Guid, comment.Timestamp, comment.Author));
			return commentEntity;
		}

		public VersionFeedbackContextEntity FeedbackContext
		{
			get;
			set;
		}

		public VersionFeedbackCommentEntity()
		{
		}

		public VersionFeedbackCommentEntity(VersionFeedbackContextEntity feedbackContext, long id, Guid guid, FeedbackAuthor author, string text, string markups, DateTime timestamp, CommentStatus status)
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

		public override VersionFeedbackReplyEntity AddReply(Guid versionGuid, FeedbackReply reply)
		{
			VersionFeedbackReplyEntity replyEntity = VersionFeedbackReplyEntity.FromReply(versionGuid, this, reply);
			Replies.Add(replyEntity);
			return replyEntity;
		}

		protected override IWorkspaceEvent CreateFeedbackCommentStatusChangedEvent(Guid versionGuid, Components.Feedback.CommentStatus status, FeedbackAuthor updater)
		{
			// Unlike the added event, the time here is DateTime.UtcNow at the moment the event is
			// built.
			return new ItemVersionFeedbackCommentStatusChangedWorkspaceEvent(versionGuid, Guid, updater, DateTime.UtcNow, status);
		}

		protected override VersionFeedbackCommentConnecterPathEntity CreateFeedackContextEntity(FeedbackConnecterPath path)
		{
			return VersionFeedbackCommentConnecterPathEntity.FromFeedbackConnecterPath(this, path);
		}
	}
}
