/*
 * Changes a feedback comment's status in one saving workspace command and, if the stored comment
 * exists, applies the same status to the caller's comment object. Inside the command the stored
 * comment records the version Guid, the new status and the active user as author, and every
 * registered status-changed event is logged on that version's registry.
 */
using Connecter.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Teamwork;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using static Connecter.Model.BusinessObjects.IVersionActivityRegistryExtensions;

namespace Connecter.Components.Feedback
{
	class ChangeItemVersionCommentStatusActionParams
	{
		public Guid VersionGuid { get; private set; }
		public FeedbackComment Comment { get; private set; }
		public CommentStatus Status { get; private set; }

		public ChangeItemVersionCommentStatusActionParams(Guid versionGuid, FeedbackComment comment, CommentStatus status)
		{
			VersionGuid = versionGuid;
			Comment = comment;
			Status = status;
		}
	}

	class ChangeItemVersionCommentStatusAction
	{
		public ChangeItemVersionCommentStatusAction(
			ITeamworkModuleState teamworkModuleState,
			IWorkspaceServiceProvider workspaceServiceProvider,
			ChangeItemVersionCommentStatusActionParams prms)
		{
			mTeamworkModuleState = teamworkModuleState;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mParams = prms;
		}

		public async Task<FeedbackActionResult> ExecuteAsync()
		{
			var commentEntity = await ChangeStatusInWorkspaceAsync().ConfigureAwait(false);
			// A null entity means the comment was not found, so the local comment keeps its old
			// status and the caller gets ActionTargetEntityNotFound.
			if (commentEntity == null)
				return FeedbackActionResult.ActionTargetEntityNotFound;

			Comment.UpdateStatus(Status);
			return FeedbackActionResult.Success;
		}

		private Guid VersionGuid => mParams.VersionGuid;
		private FeedbackComment Comment => mParams.Comment;
		private CommentStatus Status => mParams.Status;

		private Task<VersionFeedbackCommentEntity> ChangeStatusInWorkspaceAsync() => 
			mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
				ctx =>
				{
					// The lookup uses only the comment ID; the version Guid is used only for the
					// status change and for finding the registry.
					var commentEntity = ctx.VersionFeedbackContextsDataProvider().GetCommentByID(Comment.ID);
					
					if (commentEntity != null)
					{
						commentEntity.ChangeStatus(VersionGuid, Status, GetCurrentUserInfo());
						
						// ToArray takes the events before logging; every matching event is added,
						// and an empty set simply logs nothing.
						var statusChangedEvents =
							WorkspaceEventsRegistry.GetEvents().OfType<ItemVersionFeedbackCommentStatusChangedWorkspaceEvent>().ToArray();
						
						var registry = ctx.ItemVersionProvider().GetRegistryByVersionGuid(VersionGuid);
						foreach (var ev in statusChangedEvents)
						{
							registry.AddStatusChangedEvent(ev);
						}
					}

					// The returned entity also serves ExecuteAsync as its found or not-found flag.
					return commentEntity;
				});

		private FeedbackAuthor GetCurrentUserInfo()
		{
			// The cast requires the active user to be a hosted teamwork user; any other type
			// throws InvalidCastException.
			var user = (IHostedTeamworkWorkspaceUser) mTeamworkModuleState.ActiveUser;
			return new FeedbackAuthor(user.Guid, user.Name);
		}

		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly ChangeItemVersionCommentStatusActionParams mParams;
	}
}
