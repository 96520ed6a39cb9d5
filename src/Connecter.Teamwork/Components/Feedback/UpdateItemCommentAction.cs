/*
 * Saves edits to an existing feedback comment on an item. ExecuteAsync first requires the active
 * user to be the comment's author and throws InsufficientPermissionsWorkspaceAccessException
 * otherwise. It then runs a SaveChanges workspace command that loads the stored comment by ID,
 * applies the edited comment to it, and deletes every path entity the update reports as removed.
 * When the comment entity is found, new replies on the in-memory comment receive the IDs of their
 * stored counterparts; otherwise the result is ActionTargetEntityNotFound.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Teamwork;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemCommentAction : IExecutableAction<FeedbackActionResult>
    {
        #region Inputs

        private Guid ItemGuid { get { return mParams.ItemGuid; } }
        private FeedbackComment Comment { get { return mParams.Comment; } }

        #endregion

        #region  Constructors and Destructors

        public UpdateItemCommentAction(ITeamworkModuleState teamworkModuleState, IWorkspaceServiceProvider workspaceServiceProvider, UpdateItemCommentActionParams prms)
        {
            mTeamworkModuleState = teamworkModuleState;
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mParams = prms;
        }

        #endregion

        #region  Public Methods

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // The check runs before any workspace access, so a call by a non-author throws without
            // touching stored data.
            VerifyUserCanUpdateComment();

            FeedbackActionResult result = FeedbackActionResult.Success;

            var commentEntity = await UpdateCommentInWorkspaceAsync().ConfigureAwait(false);

            // ReSharper disable once ConvertIfToOrExpression
            if (commentEntity != null)
            {
                // Reads reply IDs from the entity that the completed SaveChanges command returned.
                InitializeNewReplies(commentEntity);
            }
            else
            {
                result = FeedbackActionResult.ActionTargetEntityNotFound;
            }

            return result;
        }

        #endregion

        #region  Private Methods

        private void VerifyUserCanUpdateComment()
        {
            // Only Guids are compared; the user name placed into the FeedbackAuthor plays no part
            // in the check.
            if (GetCurrentUserInfo().Guid != Comment.Author.Guid)
            {
                throw new InsufficientPermissionsWorkspaceAccessException("You don't have permissions to perform this action");
            }
        }

        private Task<FeedbackCommentEntity> UpdateCommentInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (IWorkspaceCommandContext ctx) => {
                
                // Returns null when no comment has this ID; the lambda then returns that null, and
                // ExecuteAsync turns it into ActionTargetEntityNotFound.
                var entity = ctx.ItemFeedbackContextsDataProvider().GetCommentByID(Comment.ID);

                if (entity != null)
                {
                    // The item Guid from the params is passed along with the comment. Each path
                    // entity listed as removed is deleted within the same SaveChanges command as
                    // the comment update.
                    var updateResult = entity.UpdateFromComment(ItemGuid, Comment);

                    foreach (var c in updateResult.RemovedConnecterPaths)
                    {
                        ctx.ItemFeedbackContextsDataProvider().Delete(c);
                    }
                }

                return entity;
            });
        }

        private void InitializeNewReplies(FeedbackCommentEntity commentEntity)
        {
            // Replies with ID 0 are treated as new; each one that matches a stored reply entity by
            // its Guid gets that entity's ID.
            var newReplies = Comment.Replies.Where((r) => { return r.ID == 0; });

            foreach (var reply in newReplies)
            {
                var replyEntity = commentEntity.Replies.FirstOrDefault((e) => { return e.Guid == reply.Guid; });

                if (replyEntity != null)
                {
                    // A new reply with no matching Guid among the stored replies keeps ID 0.
                    reply.InitializeID(replyEntity.ID);
                }
            }
        }

        private FeedbackAuthor GetCurrentUserInfo()
        {
            // The cast assumes the active user is a hosted workspace user; any other type throws
            // InvalidCastException here.
            var userInfo = (IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser;

            return new FeedbackAuthor(userInfo.Guid, userInfo.Name);
        }

        #endregion

        #region  Data Members

        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly UpdateItemCommentActionParams mParams;
        #endregion
    }
}
