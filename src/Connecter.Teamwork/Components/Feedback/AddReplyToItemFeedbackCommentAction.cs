/*
 * Adds a reply to an existing feedback comment and writes the stored reply's ID back onto the
 * caller's reply object. ExecuteAsync wraps AddReplyToCommentAsync in a concurrent transaction
 * with the Commit option. Inside it, a save-changes workspace command looks up the comment entity
 * by ID and attaches the reply for the given item GUID. The params class carries the item GUID,
 * comment and reply into the action.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class AddReplyToItemFeedbackCommentAction : IExecutableAction<FeedbackActionResult>
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Only the comment's ID is used for the lookup; the reply object itself is passed to the
        /// entity and later receives the new ID.
        /// </summary>
        private readonly AddReplyToItemFeedbackCommentActionParams mParams;

        private Guid ItemGuid
        {
            get { return mParams.ItemGuid; }
        }
        private FeedbackComment Comment
        {
            get { return mParams.Comment; }
        }
        private FeedbackReply Reply
        {
            get { return mParams.Reply; }
        }

        public AddReplyToItemFeedbackCommentAction(ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider, AddReplyToItemFeedbackCommentActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public Task<FeedbackActionResult> ExecuteAsync()
        {
            // The tx handle is not used; the transaction's result is whatever FeedbackActionResult
            // AddReplyToCommentAsync returns.
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                async tx =>
                {
                    return await AddReplyToCommentAsync().ConfigureAwait(false);
                });
        }

        public async Task<FeedbackActionResult> AddReplyToCommentAsync()
        {
            // Stays Success unless the command lambda fails to find the comment; the lambda writes
            // this local, so it is read only after the command has been awaited.
            var result = FeedbackActionResult.Success;
            FeedbackReplyEntity replyEntity = null;

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var contextFeedbackComment = ctx.ItemFeedbackContextsDataProvider().GetCommentByID(this.Comment.ID);
                    if (contextFeedbackComment != null)
                    {
                        // The item GUID goes with the reply to the entity, so the reply is
                        // recorded against that item within the comment.
                        replyEntity = contextFeedbackComment.AddReply(this.ItemGuid, this.Reply);
                    }
                    else
                    {
                        result = FeedbackActionResult.ActionTargetEntityNotFound;
                    }
                })
                .ConfigureAwait(false);

            // replyEntity stays null when the comment was not found, and in that case the reply
            // object's ID is left as it was.
            if (replyEntity != null)
            {
                // Runs after the save-changes command has completed, so the caller's FeedbackReply
                // takes the ID of the entity created for it.
                this.Reply.InitializeID(replyEntity.ID);
            }

            return result;
        }
    }

    internal class AddReplyToItemFeedbackCommentActionParams
    {
        public Guid ItemGuid { get; private set; }
        public FeedbackComment Comment { get; private set; }
        public FeedbackReply Reply { get; private set; }

        public AddReplyToItemFeedbackCommentActionParams(Guid itemGuid, FeedbackComment comment, FeedbackReply reply)
        {
            ItemGuid = itemGuid;
            Comment = comment;
            Reply = reply;
        }
    }
}
