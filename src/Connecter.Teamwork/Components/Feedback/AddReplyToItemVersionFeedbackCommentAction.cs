/*
 * Adds a reply to an existing feedback comment inside one saving workspace command, logs a
 * reply-added event on the version's registry, then gives the caller's reply the stored ID. The
 * lambda and ExecuteAsync share state through the captured locals result and replyEntity. A
 * missing comment yields ActionTargetEntityNotFound instead of Success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using static Connecter.Model.BusinessObjects.IVersionActivityRegistryExtensions;

namespace Connecter.Components.Feedback
{
	class AddReplyToItemVersionFeedbackCommentActionParams
	{
		/// <summary>
		/// The version is identified by Guid alone, while the target comment is found by
		/// Comment.ID.
		/// </summary>
		public Guid VersionGuid { get; private set; }
		public FeedbackComment Comment { get; private set; }
		public FeedbackReply Reply { get; private set; }
		
		public AddReplyToItemVersionFeedbackCommentActionParams(Guid versionGuid, FeedbackComment comment, FeedbackReply reply)
		{
			VersionGuid = versionGuid;
			Comment = comment;
			Reply = reply;
		}
	}
	
	class AddReplyToItemVersionFeedbackCommentAction
	{
		private Guid VersionGuid => mParams.VersionGuid;
		private FeedbackComment Comment => mParams.Comment;
		private FeedbackReply Reply => mParams.Reply;

		public AddReplyToItemVersionFeedbackCommentAction(
			IWorkspaceServiceProvider workspaceServiceProvider,
			AddReplyToItemVersionFeedbackCommentActionParams prms)
		{
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mParams = prms;
		}

		public async Task<FeedbackActionResult> ExecuteAsync()
		{
			var result = FeedbackActionResult.Success;
			// Stays null when the comment is missing, which tells the code after the command to
			// leave the reply's ID unset.
			var replyEntity = default(VersionFeedbackReplyEntity);

			await mWorkspaceServiceProvider
				.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
					ctx =>
					{
						var commentEntity = ctx.VersionFeedbackContextsDataProvider().GetCommentByID(Comment.ID);

						// A reply to a comment that no longer exists in the workspace writes
						// nothing and returns ActionTargetEntityNotFound.
						if (commentEntity != null)
						{
							replyEntity = commentEntity.AddReply(VersionGuid, Reply);
							// Last() picks the newest reply-added event in the global events
							// registry and throws if there is none.
							var replyAddedEvent = WorkspaceEventsRegistry.GetEvents().OfType<ItemVersionFeedbackCommentReplyAddedWorkspaceEvent>().Last();
							var registry = ctx.ItemVersionProvider().GetRegistryByVersionGuid(VersionGuid);
							// The reply-added event is logged on the registry of the version being
							// replied on, looked up by the same Guid passed to AddReply.
							registry.AddRepliedEvent(replyAddedEvent);
						}
						else
						{
							result = FeedbackActionResult.ActionTargetEntityNotFound;
						}
					})
				.ConfigureAwait(false);

			// replyEntity is set only inside the lambda's found branch, so a non-null value means
			// the reply was added and saved.
			if (replyEntity != null)
			{
				Reply.InitializeID(replyEntity.ID);
			}

			return result;
		}

		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly AddReplyToItemVersionFeedbackCommentActionParams mParams;
	}
}
