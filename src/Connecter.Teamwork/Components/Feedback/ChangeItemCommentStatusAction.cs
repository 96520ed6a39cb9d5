/*
 * Changes a feedback comment's status in the workspace first, and only then in the in-memory
 * FeedbackComment. A save-changes workspace command looks up the comment entity by ID and calls
 * ChangeStatus with the item GUID, the new status and an author built from the active user. The
 * command returns the entity, or null when none matches. ExecuteAsync maps null to
 * ActionTargetEntityNotFound and leaves the in-memory comment untouched. Otherwise it updates the
 * comment object's status and reports Success.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class ChangeItemCommentStatusAction : IExecutableAction<FeedbackActionResult>
    {
        /// <summary>
        /// Read only by GetCurrentUserInfo, to name the active user as the author of the status
        /// change.
        /// </summary>
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ChangeItemCommentStatusActionParams mParams;

        private Guid ItemGuid
        {
            get { return mParams.ItemGuid; }
        }
        private FeedbackComment Comment
        {
            get { return mParams.Comment; }
        }
        private CommentStatus Status
        {
            get { return mParams.Status; }
        }

        public ChangeItemCommentStatusAction(ITeamworkModuleState teamworkModuleState,
            IWorkspaceServiceProvider workspaceServiceProvider, ChangeItemCommentStatusActionParams prms)
        {
            mTeamworkModuleState = teamworkModuleState;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            FeedbackCommentEntity contextComment = await ChangeStatusInWorkspaceAsync()
                .ConfigureAwait(false);
            // A null entity means no stored comment had this ID, so nothing was changed in the
            // workspace.
            if (contextComment == null)
            {
                return FeedbackActionResult.ActionTargetEntityNotFound;
            }

            // Runs only after the stored change was made, so the caller's object never shows a
            // status that the workspace lacks.
            Comment.UpdateStatus(Status);

            return FeedbackActionResult.Success;
        }

        private Task<FeedbackCommentEntity> ChangeStatusInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync<FeedbackCommentEntity>(
                WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var commentEntity = ctx.ItemFeedbackContextsDataProvider().GetCommentByID(this.Comment.ID);
                    if (commentEntity != null)
                    {
                        commentEntity.ChangeStatus(ItemGuid, Status, this.GetCurrentUserInfo());
                    }
                    // Returns null when nothing matched, and ExecuteAsync treats that as not
                    // found.
                    return commentEntity;
                });
        }

        private FeedbackAuthor GetCurrentUserInfo()
        {
            // The active user must be an IHostedTeamworkWorkspaceUser; for any other type this
            // direct cast throws an InvalidCastException.
            var user = (IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser;
            return new FeedbackAuthor(user.Guid, user.Name);
        }
    }

    internal class ChangeItemCommentStatusActionParams
    {
        public Guid ItemGuid { get; private set; }
        public FeedbackComment Comment { get; private set; }
        public CommentStatus Status { get; private set; }

        public ChangeItemCommentStatusActionParams(Guid itemGuid, FeedbackComment comment, CommentStatus status)
        {
            ItemGuid = itemGuid;
            Comment = comment;
            Status = status;
        }
    }
}
