/*
 * Applies or removes one tag on a set of items as an undoable step. Each call builds a tag or
 * untag action, runs it, registers it with the undo manager, and queues a popup whose UNDO button
 * reverts it. Any exception in these steps is returned as a failed ActionResult instead of
 * propagating, so callers check the result rather than catching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.Items.ItemsTagging
{
    /// <summary>
    /// Class ItemsTaggingApplicationService
    /// </summary>
    [Export(typeof(IItemsTaggingApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsTaggingApplicationService : IItemsTaggingApplicationService
    {
        private readonly IUndoManager mUndoManager;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        /// <summary>
        /// MEF builds the single shared instance through this constructor and supplies all four
        /// services.
        /// </summary>
        [ImportingConstructor]
        public ItemsTaggingApplicationService(IUndoManager undoManager, IItemsManager itemsManager, IMessageDialog messageDialog, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mUndoManager = undoManager;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public async Task<ActionResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                var action = new TagItemsAction(mItemsManager, mMessageDialog, new TagItemsActionParams(tag, items));
                await action.ExecuteAsync().ConfigureAwait(false);
                // Registration comes only after execution completes; if ExecuteAsync throws, the
                // catch below returns first, so a failed change never enters the undo history.
                mUndoManager.RegisterActionAsync(action);
                // The message count enumerates items again; for example, three items give the
                // tagged-assets text for 3.
                mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton(PopupNotificationMessages.Tags.GetAssetsTagged(items.Count()), "UNDO", () =>
                {
                    // Passes the action's ActionInfo rather than the action, so the undo manager
                    // decides whether this action is still the one to undo.
                    mUndoManager.UndoIfActionMatchesAsync(action.ActionInfo);
                }));

                return ActionResult.Successful();
            }
            catch (Exception ex)
            {
                return ActionResult.Failed(ex);
            }
        }

        public async Task<ActionResult> UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                // Mirrors TagItemsAsync, using the untag action and the untagged-assets message.
                var action = new UntagItemsAction(mItemsManager, mMessageDialog, new UntagItemsActionParams(tag, items));
                await action.ExecuteAsync().ConfigureAwait(false);
                mUndoManager.RegisterActionAsync(action);
                mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton(PopupNotificationMessages.Tags.GetAssetsUntagged(items.Count()), "UNDO", () =>
                {
                    mUndoManager.UndoIfActionMatchesAsync(action.ActionInfo);
                }));

                return ActionResult.Successful();
            }
            catch (Exception ex)
            {
                return ActionResult.Failed(ex);
            }
        }
    }
}
