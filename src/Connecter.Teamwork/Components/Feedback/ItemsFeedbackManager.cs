/*
 * Runs every feedback operation on catalogued items: reading comments, adding and removing
 * feedback contexts, adding comments and replies, editing them and changing comment status. Each
 * public method wraps its arguments in an action-specific params object, builds the matching
 * action with the services it needs and runs it through one shared ActionExecutionsManager. Write
 * operations first call VerifyPermissions with their ItemPermissions.Feedback value. When
 * catalogued data finishes loading, a message bus handler starts a bulk load of the per-item
 * has-feedback flags.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Because of the shared creation policy, one instance serves both the component contract and
    /// the feedback manager contract, so the bus registration in the constructor happens once per
    /// container.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [Export(typeof(IItemsFeedbackManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsFeedbackManager : ApplicationComponentBase, IItemsFeedbackManager, IFeedbackManager
    {
        /// <summary>
        /// These six services are stored unchanged from the importing constructor and handed on to
        /// whichever actions need them; the manager does no data access itself.
        /// </summary>
        private readonly IItemsManager mItemsManager;
        private readonly ITransactionManager mTransactionManager;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        /// <summary>
        /// Every operation, including the bulk flag load started from the bus handler, goes through
        /// this one executor.
        /// </summary>
        private readonly ActionExecutionsManager mActionExecutionsManager;

        /// <summary>
        /// Both flags ask the permissions manager on each read, so a permission change shows up
        /// without recreating this component.
        /// </summary>
        public bool HasPermissionsToReply => mPermissionsManager.HasPermissionsFor(ItemPermissions.Feedback.AddReplies);
        public bool HasPermissionsToAddComments => mPermissionsManager.HasPermissionsFor(ItemPermissions.Feedback.AddComments);

        [ImportingConstructor]
        public ItemsFeedbackManager(IItemsManager itemsManager, IPermissionsManager permissionsManager, ITransactionManager transactionManager,
            ITeamworkModuleState teamworkModuleState, ICataloguedItemsContainer cataloguedItemsContainer, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mItemsManager = itemsManager;
            mPermissionsManager = permissionsManager;
            mTransactionManager = transactionManager;
            mTeamworkModuleState = teamworkModuleState;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            // The executor is created before the handler is registered, so the handler never sees
            // it unset.
            mActionExecutionsManager = new ActionExecutionsManager();

            // The handler only starts the flag loading for all catalogued items without awaiting
            // it, so it does not hold up whoever publishes the fully-loaded event.
            MessageBus.RegisterEventHandler<CataloguedDataFullyLoadedDomainEvent>(OnCataloguedDataFullyLoadedDomainEvent, EventRegistrationOptions.None);
        }

        /// <summary>
        /// Only the context's ID goes into the workspace query; the call hands back the query's
        /// task directly, with no action or executor involved.
        /// </summary>
        public Task<bool> HasCommentsForContextAsync(IFeedbackContext feedbackContext)
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemFeedbackContextsDataProvider().HasCommentsForContext(feedbackContext.ID));
        }

        public async Task<GetFeedbackResult> GetFeedbackAsync(IBaseItem item)
        {
            // This read path has no permission check here and passes the item as IBaseItem without
            // casting it.
            GetFeedbackForItemAction action = new GetFeedbackForItemAction(mWorkspaceServiceProvider, new GetFeedbackForItemActionParams(item));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task RefreshHasFeedbackPropertyForItemAsync(IBaseItem item)
        {
            // The cast to BaseItem throws InvalidCastException if the item is some other IBaseItem
            // implementation; the same cast appears in every method that takes an IBaseItem.
            RefreshHasFeedbackPropertyForItemAction action = new RefreshHasFeedbackPropertyForItemAction(mWorkspaceServiceProvider, new RefreshHasFeedbackPropertyForItemActionParams((BaseItem)item));
            await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task AddFeedbackContextAsync(IBaseItem item, IFeedbackContext context)
        {
            // The permission check runs before the action is built or run.
            mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddRemoveFeedbackContexts);
            AddFeedbackContextToItemAction action = new AddFeedbackContextToItemAction(mItemsManager, mTransactionManager, mWorkspaceServiceProvider, new AddFeedbackContextToItemActionParams((BaseItem)item, context));
            await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task<FeedbackActionResult> RemoveFeedbackContextAsync(IBaseItem item, IFeedbackContext context)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddRemoveFeedbackContexts);
            RemoveFeedbackContextFromItemAction action = new RemoveFeedbackContextFromItemAction(mTransactionManager, mWorkspaceServiceProvider, new RemoveFeedbackContextFromItemActionParams((BaseItem)item, context));
            FeedbackActionResult removalResult = await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);

            // The has-feedback refresh runs only on Success. Its task is not awaited, so the
            // removal result returns without waiting for the refresh, and the refresh's own
            // outcome does not reach this caller.
            if (removalResult == FeedbackActionResult.Success)
                RefreshHasFeedbackPropertyForItemAsync(item);

            return removalResult;
        }

        public async Task<FeedbackActionResult> AddCommentAsync(IBaseItem item, IFeedbackContext context, FeedbackComment comment)
        {
            // This checks the same permission that HasPermissionsToAddComments reports, so callers
            // can use that flag to decide whether to offer the action.
            mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddComments);
            AddCommentToItemFeedabckAction action = new AddCommentToItemFeedabckAction(mItemsManager, mTransactionManager, mWorkspaceServiceProvider, new AddCommentToItemFeedabckActionParams((BaseItem)item, context, comment));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        /// <summary>
        /// The item is identified only by its Guid here, so there is no BaseItem cast.
        /// </summary>
        public async Task<FeedbackActionResult> AddReplyToCommentAsync(Guid itemGuid, FeedbackComment comment, FeedbackReply reply)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddReplies);
            AddReplyToItemFeedbackCommentAction action = new AddReplyToItemFeedbackCommentAction(mTransactionManager, mWorkspaceServiceProvider, new AddReplyToItemFeedbackCommentActionParams(itemGuid, comment, reply));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task<FeedbackActionResult> UpdateReplyAsync(FeedbackReply reply)
        {
            // This action gets the module state instead of the permissions manager; this method
            // runs no permission check before it.
            UpdateItemCommentReplyAction action = new UpdateItemCommentReplyAction(mTeamworkModuleState, mWorkspaceServiceProvider, new UpdateItemCommentReplyActionParams(reply));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task<FeedbackActionResult> UpdateCommentAsync(Guid itemGuid, FeedbackComment comment)
        {
            // Like reply updates, comment edits take the module state and run no permission check
            // in this method.
            UpdateItemCommentAction action = new UpdateItemCommentAction(mTeamworkModuleState, mWorkspaceServiceProvider, new UpdateItemCommentActionParams(itemGuid, comment));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        public async Task<FeedbackActionResult> ChangeCommentStatusAsync(Guid itemGuid, FeedbackComment comment, CommentStatus status)
        {
            // Changing a status needs its own ChangeCommentStatus permission, separate from the
            // permission to add comments.
            mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.ChangeCommentStatus);
            ChangeItemCommentStatusAction action = new ChangeItemCommentStatusAction(mTeamworkModuleState, mWorkspaceServiceProvider, new ChangeItemCommentStatusActionParams(itemGuid, comment, status));
            return await mActionExecutionsManager.ExecuteAsync(action).ConfigureAwait(false);
        }

        /// <summary>
        /// The event's contents are ignored; every fully-loaded event starts a fresh bulk load over
        /// the whole catalogued items container.
        /// </summary>
        private void OnCataloguedDataFullyLoadedDomainEvent(CataloguedDataFullyLoadedDomainEvent evnt)
        {
            LoadHasFeedbackPropertiesForItemsAction action = new LoadHasFeedbackPropertiesForItemsAction(mCataloguedItemsContainer, mWorkspaceServiceProvider);
            // The returned task is discarded, so any failure in the load does not reach the
            // publisher of the event.
            mActionExecutionsManager.ExecuteAsync(action);
        }
    }
}
