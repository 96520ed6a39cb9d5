/*
 * Persisted form of a feedback context on an item version, keyed by the version's numeric ID, with
 * the whole context stored as a JSON string. CreateFeedbackContext turns it back into a context
 * together with its comments. Workspace events for adding and removing the context are keyed by
 * the version Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
	public class VersionFeedbackContextEntity : FeedbackContextEntityBase<VersionFeedbackCommentEntity>
	{
		public static VersionFeedbackContextEntity FromFeedbackContext(Model.BusinessObjects.IVersionDetails versionDetails, IFeedbackContext context)
		{
			// VersionID comes from versionDetails.ID, while the event below uses
			// versionDetails.Guid.
			VersionFeedbackContextEntity contextEntity = new VersionFeedbackContextEntity(versionDetails.ID, context.Guid, context.Type, JSONSerializer.Instance.SerializeToString(context));
			contextEntity.AddEvent(ItemVersionFeedbackContextAddedWorkspaceEvent.ForEntity(versionDetails.Guid, contextEntity));
			return contextEntity;
		}

		public long VersionID
		{
			get;
			set;
		}

		public VersionFeedbackContextEntity()
		{
		}

		public VersionFeedbackContextEntity(long versionID, Guid guid, FeedbackContextType type, string context)
		{
			VersionID = versionID;
			Guid = guid;
			Type = type;
			Context = context;
		}

		public CreateFeedbackContextFromEntityResult CreateFeedbackContext()
		{
			IFeedbackContext feedbackContext = ToFeedbackContext();
			List<FeedbackComment> comments = new List<FeedbackComment>();
			foreach (VersionFeedbackCommentEntity feedbackComment in Comments)
			{
				comments.Add(FeedbackComment.FromEntity(feedbackContext, feedbackComment));
			}
			return new CreateFeedbackContextFromEntityResult(feedbackContext, comments);
		}

		/// <summary>
		/// This only records the removal event; the context and its comments are left unchanged
		/// here.
		/// </summary>
		public void PrepareForDeletion(Guid versionGuid)
		{
			AddEvent(ItemVersionFeedbackContextRemovedWorkspaceEvent.ForEntity(versionGuid, this));
		}
		protected override IEnumerable<FeedbackConnecterPathEntity> EnumerateAllConnecterPaths()
		{
			// Union combines comment paths and reply paths lazily and drops duplicates under the
			// default equality of the path entities.
			return Comments
				.SelectMany(c => c.ConnecterPaths)
				.Cast<FeedbackConnecterPathEntity>()
				.Union(
					Comments
					.SelectMany(c => c.Replies.SelectMany(r => r.ConnecterPaths))
					.Cast<FeedbackConnecterPathEntity>()
				);
		}
	}
}
