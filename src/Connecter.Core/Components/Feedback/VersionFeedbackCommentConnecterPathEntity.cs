/*
 * Links one version feedback comment to a connecter path, storing the path's ID, its message type
 * and the serialized message.
 */
using System;

namespace Connecter.Components.Feedback
{
	public class VersionFeedbackCommentConnecterPathEntity : FeedbackConnecterPathEntity
	{
		public static VersionFeedbackCommentConnecterPathEntity FromFeedbackConnecterPath
		(
			VersionFeedbackCommentEntity comment,
			FeedbackConnecterPath path
		)
		{
			// The Comment back-reference is set here, so the caller must already have created the
			// comment entity.
			return new VersionFeedbackCommentConnecterPathEntity()
			{
			   ID = path.ID,
			   Comment = comment,
			   Type = path.ConnecterPathMessage.Type,
			   ConnecterPath = FeedbackConnecterPathEntity.SerializeConnecterPath(path.ConnecterPathMessage)
			};
		}

		public VersionFeedbackCommentEntity Comment
		{
			get;
			set;
		}

		public VersionFeedbackCommentConnecterPathEntity()
		{
		}
	}
}
