/*
 * Saves edits to an existing reply on a feedback comment. ExecuteAsync requires the active user's
 * Guid to match the reply author's Guid and throws InsufficientPermissionsWorkspaceAccessException
 * otherwise. It then calls AddReplyAsync, which runs a SaveChanges workspace command that loads
 * the stored reply by ID, applies the edited reply, and deletes each path entity the update
 * reports as removed. A missing reply yields ActionTargetEntityNotFound rather than an exception.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Teamwork;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemCommentReplyAction : IExecutableAction<FeedbackActionResult>
    {
        #region Inputs

        private FeedbackReply Reply { get { return mParams.Reply; } }

        #endregion
        #region Constructors and Destructors

        public UpdateItemCommentReplyAction(ITeamworkModuleState teamworkModuleState, IWorkspaceServiceProvider workspaceServiceProvider, UpdateItemCommentReplyActionParams prms)
        {
            mTeamworkModuleState = teamworkModuleState;
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mParams = prms;
        }

        #endregion

        #region  Public Methods

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // Checked before the workspace command starts, so a call by a non-author never opens a
            // command.
            VerifyUserCanUpdateReply();

            return await AddReplyAsync().ConfigureAwait(false);
        }

        #endregion

        #region  Private Methods

        private void VerifyUserCanUpdateReply()
        {
            if (GetCurrentUserInfo().Guid != Reply.Author.Guid)
            {
                throw new InsufficientPermissionsWorkspaceAccessException("You don't have permissions to perform this action");
            }
        }

        private FeedbackAuthor GetCurrentUserInfo()
        {
            // The cast throws InvalidCastException if the active user is not a hosted workspace
            // user; only the Guid is used by the check.
            var userInfo = (IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser;

            return new FeedbackAuthor(userInfo.Guid, userInfo.Name);
        }

        private async Task<FeedbackActionResult> AddReplyAsync()
        {
            // Stays Success unless the lookup returns null. Unlike the comment action, no IDs are
            // copied back onto the in-memory reply afterwards.
            var result = FeedbackActionResult.Success;

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (IWorkspaceCommandContext ctx) => {

                var entity = ctx.ItemFeedbackContextsDataProvider().GetReplyByID(Reply.ID);

                if (entity != null)
                {
                    var updateResult = entity.UpdateFromReply(Reply);

                    // Removed path entities are deleted inside the same SaveChanges command as the
                    // reply update.
                    foreach (var c in updateResult.RemovedConnecterPaths)
                    {
                        ctx.ItemFeedbackContextsDataProvider().Delete(c);
                    }
                }
                else
                {
                    result = FeedbackActionResult.ActionTargetEntityNotFound;
                }
            }).ConfigureAwait(false);

            return result;
        }

        #endregion

        #region  Data Members

        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly UpdateItemCommentReplyActionParams mParams;

        #endregion
    }
}
