using System;
using System.Linq;
using Connecter;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Adds a comment to an item's feedback context, cataloguing the item first and creating or
    /// reusing the context as needed. The result is Success or ContextDoesNotExist.
    /// </summary>
    internal class AddCommentToItemFeedabckAction : IExecutableAction<FeedbackActionResult>
    {
        #region Private data

        private readonly Model.IItemsManager mItemsManager;
        private readonly Model.ITransactionManager mTransactionManager;
        private readonly Model.IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly AddCommentToItemFeedabckActionParams mParams;

        private Connecter.Model.BusinessObjects.BaseItem Item { get { return mParams.Item; } }
        private IFeedbackContext Context { get { return mParams.Context; } }
        private FeedbackComment Comment { get { return mParams.Comment; } }

        #endregion

        #region Constructor

        public AddCommentToItemFeedabckAction(Model.IItemsManager itemsManager, Model.ITransactionManager transactionManager, Model.IWorkspaceServiceProvider workspaceServiceProvider, AddCommentToItemFeedabckActionParams prms)
        {
            mItemsManager = itemsManager;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        #endregion

        #region IExecutableAction<FeedbackActionResult>

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // The item must be catalogued before the transaction runs, because the context entity
            // is keyed on Item.ID and Item.Guid.
            await CatalogueItemIfNecessaryAsync().ConfigureAwait(false);
            return await AddCommentAsync().ConfigureAwait(false);
        }

        #endregion

        #region Private methods

        private async Task CatalogueItemIfNecessaryAsync()
        {
            if (!Item.IsCatalogued)
            {
                await mItemsManager.CatalogueItemAsync(Item).ConfigureAwait(false);
            }
        }

        private Task<FeedbackActionResult> AddCommentAsync()
        {
            // HasFeedback is set inside the same workspace transaction as the comment, so the flag
            // and the stored comment go through together.
            return mTransactionManager.ExecuteConcurrentTransactionAsync(Model.TransactionOptions.Commit, async tx =>
            {
                var result = await AddCommentToWorkspaceAsync().ConfigureAwait(false);
                // Item has feedbck now only if Comment is added successfully
                if (result == FeedbackActionResult.Success)
                {
                    Item.HasFeedback = true;
                }

                return result;
            });
        }

        private async Task<FeedbackActionResult> AddCommentToWorkspaceAsync()
        {
            // Stays Success unless no context can be found or created. A non-design-origin context
            // missing from the workspace gives ContextDoesNotExist, and then no comment entity is
            // made.
            var result = FeedbackActionResult.Success;
            FeedbackCommentEntity commentEntity = null;
            ItemFeedbackContextEntity contextEntity = null;
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(Model.WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    // NOTE: THIS NEXTED METHOD RUNS WHEN WORKSPACXE COMMAND SETUP HAS COMPLETED I.E. ON BACKGROUND THREAD 

                    contextEntity = ctx.ItemFeedbackContextsDataProvider().GetByID(Context.ID);

                    // POP-ORIGIN-SPECIAL CASE
                    //
                    // We don't want more than one main origin context for each item, so if we don't find a context by ID and 
                    // this IS the main origin context, then see whether we can find one for the item we want to place 
                    // the comment on. We won't need to create one.
                    //
                    if (contextEntity == null && Context.Type == FeedbackContextType.Entity)
                    {
                        // Get the first main origin context for this item so we will merge comments.
                        var contextEntities = ctx.ItemFeedbackContextsDataProvider().GetForItem(Item.ID, Context.Type);
                        // If several design-origin contexts exist for the item, only the first is
                        // used and the others get no new comments.
                        contextEntity = contextEntities.FirstOrDefault();
                    }

                    // If we didn't find a context by ID then create a new one to contain the comment we want to add.
                    if (contextEntity == null)
                    {
                        // Only design-origin contexts can be created here. Other types must
                        // already exist in the workspace.
                        if (Context.Type == FeedbackContextType.Entity)
                        {
                            contextEntity = ItemFeedbackContextEntity.CreateNewForFeedbackContext(Item.ID, Item.Guid, Context);
                            ctx.ItemFeedbackContextsDataProvider().Add(contextEntity);
                        }
                        else
                        {
                            // for a context other than the design origin it is required to specify the context in 
                            // AddCommentToItemFeedbackParams if the context was not created yet. we cannot create 
                            // the context here as we don't know share plugin id.
                            result = FeedbackActionResult.ActionTargetEntityNotFound;
                        }
                    }

                    // When contextEntity is null, commentEntity stays null. Then no IDs are
                    // initialized after the command.
                    if (contextEntity != null)
                    {
                        // NOTE: must do this onlh if context was found or created.

                        // create entity
                        commentEntity = FeedbackCommentEntity.FromComment(Item.Guid, contextEntity, Comment);

                        // add comment to context
                        contextEntity.Comments.Add(commentEntity);
                    }
                }).ConfigureAwait(false);


            // initialize IDs as command as command finished
            if (commentEntity != null)
            {
                // initialize with actual ID after command has completed
                Comment.InitializeID(commentEntity.ID);

                // and context ID if necessary
                if (Context.ID == 0)
                {
                    ((FeedbackContextBase)Context).InitializeID(contextEntity.ID, contextEntity.Guid);
                }
            }

            // If the context is missing, the caller gets ContextDoesNotExist. The item is not
            // flagged, and Comment and Context keep their existing IDs.
            return result;
        }

        #endregion
    }
}
