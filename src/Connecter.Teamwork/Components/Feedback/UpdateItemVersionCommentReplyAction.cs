/*
 * Saves an edited reply to a feedback comment, which only the reply's author may do. ExecuteAsync
 * compares the active user's Guid with the reply author's Guid and throws when they differ.
 * AddReplyAsync then runs a saving workspace command that loads the stored reply by ID, updates it
 * from the reply object, and deletes the connecter paths the update removed. A missing reply gives
 * a not-found result, which is set inside the callback and returned after the command completes.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using System.Threading.Tasks;
using DataProvider =  Connecter.DataAccess.IWorkspaceCommandContextExtensions;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemVersionCommentReplyAction
    {
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly UpdateItemVersionCommentReplyActionParams mParams;

        private FeedbackReply Reply
        {
            get
            {
                return this.mParams.Reply;
            }
        }

        public UpdateItemVersionCommentReplyAction(ITeamworkModuleState teamworkModuleState, IWorkspaceServiceProvider workspaceServiceProvider, UpdateItemVersionCommentReplyActionParams prms)
        {
            this.mTeamworkModuleState = teamworkModuleState;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // Runs before the workspace command, so a permission failure throws without any stored
            // change.
            this.VerifyUserCanUpdateReply();
            return await AddReplyAsync().ConfigureAwait(false);
        }

        private void VerifyUserCanUpdateReply()
        {
            if (this.GetCurrentUserInfo().Guid != this.Reply.Author.Guid)
                throw new InsufficientPermissionsWorkspaceAccessException("You don't have permissions to perform this action");
        }

        private FeedbackAuthor GetCurrentUserInfo()
        {
            // A user of any other type makes this cast throw InvalidCastException before any
            // permission decision; only the Guid of the built author is used by the caller.
            var user = (IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser;
            return new FeedbackAuthor(user.Guid, user.Name);
        }

        private async Task<FeedbackActionResult> AddReplyAsync()
        {
            var result = FeedbackActionResult.Success;
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var entity = DataProvider.VersionFeedbackContextsDataProvider(ctx).GetReplyByID(Reply.ID);
                    if (entity != null)
                    {
                        // The update returns the connecter paths it dropped from the reply, and
                        // each one is deleted through the provider within the same saving command.
                        var feedbackResult = entity.UpdateFromReply(Reply);
                        foreach (VersionFeedbackReplyConnecterPathEntity paths in feedbackResult.RemovedConnecterPaths)
                        {
                            DataProvider.VersionFeedbackContextsDataProvider(ctx).Delete(paths);
                        }
                    }
                    else
                    {
                        result = FeedbackActionResult.ActionTargetEntityNotFound;
                    }
                }
            ).ConfigureAwait(false);
            // Success unless the callback found no stored reply with the reply's ID.
            return result;

        }
    }

    internal class UpdateItemVersionCommentReplyActionParams
    {
        public FeedbackReply Reply { get; private set; }

        public UpdateItemVersionCommentReplyActionParams(FeedbackReply reply)
        {
            this.Reply = reply;
        }
    }
}
