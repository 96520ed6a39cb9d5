/*
 * Saves an edited feedback comment on an item version and then fills in the IDs of new replies on
 * the caller's comment object. ExecuteAsync first checks that the active user is the comment's
 * author and throws if not. It then runs a saving workspace command that updates the stored
 * comment, deletes the connecter paths the update dropped, and adds reply-added events to the
 * version's registry. After the command returns, replies that the caller added without an ID
 * receive the IDs of their stored counterparts, matched by Guid. A missing comment gives a
 * not-found result instead of an exception.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using System;
using System.Linq;
using System.Threading.Tasks;
using DataProvider =  Connecter.DataAccess.IWorkspaceCommandContextExtensions;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemVersionCommentAction
    {
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly UpdateItemVersionCommentActionParams mParams;

        private Guid VersionGuid
        {
            get
            {
                return this.mParams.VersionGuid;
            }
        }

        private FeedbackComment Comment
        {
            get
            {
                return this.mParams.Comment;
            }
        }

        public UpdateItemVersionCommentAction(ITeamworkModuleState teamworkModuleState, IWorkspaceServiceProvider workspaceServiceProvider, UpdateItemVersionCommentActionParams prms)
        {
            this.mTeamworkModuleState = teamworkModuleState;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // The permission check runs before the workspace is touched, so a rejected edit leaves
            // stored data unchanged.
            this.VerifyUserCanUpdateComment();
            var result = FeedbackActionResult.Success;
            var commentEntity = await this.UpdateCommentInWorkspaceAsync().ConfigureAwait(false);
            // A null entity means no stored comment has this comment's ID; the replies then keep
            // their zero IDs and not-found is returned.
            if (commentEntity != null)
                this.InitializeReplies(commentEntity);
            else
                result = FeedbackActionResult.ActionTargetEntityNotFound;
            return result;
        }

        private void VerifyUserCanUpdateComment()
        {
            // Authorship is compared by Guid only; the author's name plays no part.
            if (this.GetCurrentUserInfo().Guid != this.Comment.Author.Guid)
                throw new InsufficientPermissionsWorkspaceAccessException("You don't have permissions to perform this action");
        }

        private Task<VersionFeedbackCommentEntity> UpdateCommentInWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var entity = DataProvider.VersionFeedbackContextsDataProvider(ctx).GetCommentByID(this.Comment.ID);
                    if (entity != null)
                    {
                        // The update reports which connecter paths the edit removed, and each of
                        // them is deleted here through the data provider within the same saving
                        // command.
                        var result = entity.UpdateFromComment(this.VersionGuid, this.Comment);
                        foreach (VersionFeedbackCommentConnecterPathEntity paths in result.RemovedConnecterPaths)
                        {
                            DataProvider.VersionFeedbackContextsDataProvider(ctx).Delete(paths);                            
                        }

                        // Reads the reply-added events currently held by the workspace events
                        // registry and adds each one to the registry of the version found by
                        // VersionGuid.
                        var events = Connecter.DataAccess.WorkspaceEventsRegistry.GetEvents().OfType<ItemVersionFeedbackCommentReplyAddedWorkspaceEvent>().ToArray();
                        var registry = DataProvider.ItemVersionProvider(ctx).GetRegistryByVersionGuid(VersionGuid);

                        foreach (ItemVersionFeedbackCommentReplyAddedWorkspaceEvent feedbackEvent in events)
                        {
                            registry.AddRepliedEvent(feedbackEvent);
                        }
                    }
                    return entity;
                }
            );
        }

        private void InitializeReplies(VersionFeedbackCommentEntity commentEntity)
        {
            // Only replies whose ID is 0 are changed; replies that already have IDs keep them. A
            // new reply with Guid G receives the ID of the stored reply that carries G.
            foreach (var reply in this.Comment.Replies.Where(r => r.ID == 0))
            {
                var replyEntity = commentEntity.Replies.FirstOrDefault(e => e.Guid == reply.Guid);
                reply.InitializeID(replyEntity.ID);
            }
        }

        private FeedbackAuthor GetCurrentUserInfo()
        {
            // The cast to the hosted teamwork user type is needed to read the Guid and name; any
            // other user type makes it throw InvalidCastException.
            var user = (IHostedTeamworkWorkspaceUser)this.mTeamworkModuleState.ActiveUser;
            return new FeedbackAuthor(user.Guid, user.Name);
        }
    }

    internal class UpdateItemVersionCommentActionParams
    {
        public Guid VersionGuid { get; private set; }
        public FeedbackComment Comment { get; private set; }

        public UpdateItemVersionCommentActionParams(Guid versionGuid, FeedbackComment comment)
        {
            this.VersionGuid = versionGuid;
            this.Comment = comment;
        }
    }
}
