/*
 * Catalogues the item when needed and then, inside a committed concurrent transaction, adds a new
 * feedback context entity for it through a save-changes workspace command. The stored entity's ID
 * and Guid are copied back onto the caller's context object before the item is flagged as having
 * feedback. Unlike the comment action, no existing context is looked up first, so each run adds
 * another context record.
 */
using System;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;

namespace Connecter.Components.Feedback
{
    internal class AddFeedbackContextToItemAction : IExecutableAction
    {
        #region Private data

        private readonly Model.IItemsManager mItemsManager;
        private readonly Model.ITransactionManager mTransactionManager;
        private readonly Model.IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly AddFeedbackContextToItemActionParams mParams;

        private Connecter.Model.BusinessObjects.BaseItem Item { get { return mParams.Item; } }
        private IFeedbackContext Context { get { return mParams.Context; } }

        #endregion

        #region Constructor

        public AddFeedbackContextToItemAction(Model.IItemsManager itemsManager, Model.ITransactionManager transactionManager, Model.IWorkspaceServiceProvider workspaceServiceProvider, AddFeedbackContextToItemActionParams prms)
        {
            mItemsManager = itemsManager;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        #endregion

        #region IExecutableAction

        public async Task ExecuteAsync()
        {
            // Cataloguing is awaited to completion before the transaction starts, so it has
            // finished before the item's ID and Guid are used to build the context entity.
            await CatalogueItemIfNecessaryAsync().ConfigureAwait(false);
            await AddFeedbackContextAsync().ConfigureAwait(false);
        }

        #endregion

        private async Task CatalogueItemIfNecessaryAsync()
        {
            if (!Item.IsCatalogued)
            {
                await mItemsManager.CatalogueItemAsync(Item).ConfigureAwait(false);
            }
        }
        
        #region Adding context

        private Task AddFeedbackContextAsync()
        {
            return mTransactionManager.ExecuteConcurrentTransactionAsync(Model.TransactionOptions.Commit, async tx =>
            {
                // If the workspace command throws, the exception leaves the lambda here, so
                // neither the context ID nor the feedback flag is set.
                var contextEntity = await AddContextToWorkspaceAsync().ConfigureAwait(false);
                InitializeContextID(contextEntity);

                // Item has feedbck now only if context is added successfully
                Item.HasFeedback = true;
            });
        }

        private Task<ItemFeedbackContextEntity> AddContextToWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(Model.WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                var contextEntity = ItemFeedbackContextEntity.CreateNewForFeedbackContext(Item.ID, Item.Guid, Context);
                ctx.ItemFeedbackContextsDataProvider().Add(contextEntity);
                // Returning the entity makes it the result of the command task, so its ID is read
                // only after the SaveChanges command has completed.
                return contextEntity;
            });
        }

        /// <summary>
        /// Context must be a FeedbackContextBase at run time; any other implementation makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private void InitializeContextID(ItemFeedbackContextEntity contextEntity)
        {
            ((FeedbackContextBase)Context).InitializeID(contextEntity.ID, contextEntity.Guid);
        }

        #endregion
    }
}
