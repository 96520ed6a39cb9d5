/*
 * Links one reply on a version feedback comment to a connecter path, storing the path's ID,
 * message type and serialized message, with Reply pointing back to its owner.
 */
using System;

namespace Connecter.Components.Feedback
{
	public class VersionFeedbackReplyConnecterPathEntity : FeedbackConnecterPathEntity
	{
		public static VersionFeedbackReplyConnecterPathEntity FromFeedbackConnecterPath
		(
			VersionFeedbackReplyEntity reply,
			FeedbackConnecterPath path
		)
		{
			return new VersionFeedbackReplyConnecterPathEntity()
			{
			   ID = path.ID,
			   Reply = reply,
			   Type = path.ConnecterPathMessage.Type,
			   ConnecterPath = FeedbackConnecterPathEntity.SerializeConnecterPath(path.ConnecterPathMessage)
			};
		}

		public VersionFeedbackReplyEntity Reply
		{
			get;
			set;
		}

		public VersionFeedbackReplyConnecterPathEntity()
		{
		}
	}
}
