/*
 * Persisted form of a reply to a version feedback comment. Code outside this class can only create
 * it through FromReply, since both constructors are private; FromReply copies the reply, attaches
 * its connecter paths and records a reply-added event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
	public class VersionFeedbackReplyEntity : FeedbackReplyEntityBase<VersionFeedbackReplyConnecterPathEntity>
	{
		public static VersionFeedbackReplyEntity FromReply(Guid versionGuid, VersionFeedbackCommentEntity commentEntity, FeedbackReply reply)
		{
			VersionFeedbackReplyEntity replyEntity = new VersionFeedbackReplyEntity(reply.ID, reply.Guid, reply.Author, reply.Text, reply.Timestamp)
			{
				Comment = commentEntity
			};
			// Each path entity points back to this reply, so the reply entity must exist first.
			replyEntity.ConnecterPaths.AddRange
			(
				reply.ConnecterPaths
				.Select(p => VersionFeedbackReplyConnecterPathEntity.FromFeedbackConnecterPath(replyEntity, p))
			);
			// The timestamp and author come from the copied reply, so the event reflects when the
			// reply was written.
			replyEntity.AddEvent(new ItemVersionFeedbackCommentReplyAddedWorkspaceEvent(versionGuid, replyEntity.Guid, commentEntity.Guid, replyEntity.Timestamp, replyEntity.Author));
			return replyEntity;
		}

		public VersionFeedbackCommentEntity Comment
		{
			get;
			set;
		}

		private VersionFeedbackReplyEntity()
		{
		}

		private VersionFeedbackReplyEntity(long iD, Guid guid, FeedbackAuthor author, string text, DateTime timestamp)
		{
			ID = iD;
			Guid = guid;
			Author = author;
			Text = text;
			Timestamp = timestamp;
		}

		protected override VersionFeedbackReplyConnecterPathEntity CreateConnecterPath(FeedbackConnecterPath path)
		{
			return VersionFeedbackReplyConnecterPathEntity.FromFeedbackConnecterPath(this, path);
		}
	}
}
