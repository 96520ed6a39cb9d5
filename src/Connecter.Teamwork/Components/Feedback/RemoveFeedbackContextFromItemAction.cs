/*
 * Deletes one feedback context from an item's stored data and reports whether that context was
 * found. ExecuteAsync wraps the work in a concurrent transaction from the transaction manager.
 * Inside it, a SaveChanges workspace command looks up the context entity by the ID from the
 * params, has it prepare for deletion with the item's Guid, and then deletes it. A missing entity
 * is not treated as an error: the result becomes ActionTargetEntityNotFound instead of Success.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class RemoveFeedbackContextFromItemAction : IExecutableAction<FeedbackActionResult>
    {
        #region Inputs

        private BaseItem Item { get { return mParams.Item; } }
        private IFeedbackContext Context { get { return mParams.Context; } }

        #endregion

        #region Constructors and Destructors

        public RemoveFeedbackContextFromItemAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RemoveFeedbackContextFromItemActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mParams = prms;
        }

        #endregion

        #region Public Methods

        public Task<FeedbackActionResult> ExecuteAsync()
        {
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.None, async (ITransaction tx) =>
            {
                return await RemoveContextFromWorkspaceAsync().ConfigureAwait(false);
            } );
        }

        private async Task<FeedbackActionResult> RemoveContextFromWorkspaceAsync()
        {
            // Starts as Success and is changed only by the command callback when the lookup
            // returns null; it is read only after the command has been awaited.
            var result = FeedbackActionResult.Success;

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (IWorkspaceCommandContext ctx) =>
            {
                var entity = ctx.ItemFeedbackContextsDataProvider().GetByID(Context.ID);

                if (entity != null)
                {
                    // PrepareForDeletion runs before Delete and receives the owning item's Guid,
                    // not its numeric ID.
                    entity.PrepareForDeletion(Item.Guid);

                    ctx.ItemFeedbackContextsDataProvider().Delete(entity);
                }
                else
                {
                    result = FeedbackActionResult.ActionTargetEntityNotFound;
                }
            }).ConfigureAwait(false);

            return result;
        }

        #endregion

        #region Data Members

        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveFeedbackContextFromItemActionParams mParams;

        #endregion
    }
}
