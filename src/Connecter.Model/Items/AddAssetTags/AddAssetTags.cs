/*
 * Pastes tags from a shared data buffer onto the items selected in a context menu. GetStatus
 * offers the command only while the buffer holds tag data under the key that OnExecute reads.
 * ProcessData runs an AddAssetTagsAction in the background. When at least one item was tagged, it
 * registers the action with the undo manager and queues a notification with an UNDO button.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.AddAssetTags
{
    /// <summary>
    /// MEF exports this as a context-menu command, and the Shared policy makes every importer get
    /// the same instance.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AddAssetTags : ItemsContextMenuCommandBase
    {
        public override string ID { get { return "AddAssetTags"; } }

        public override double OrderingPriority { get { return ItemsContextMenuCommandsOrdering.AddAssetTags; } }

        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.Tags | ItemsContextMenuCommandType.Tags; } }

        private readonly IUndoManager mUndoManager;
        private readonly IItemsManager mItemsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public AddAssetTags(IUndoManager undoManager, IItemsManager itemsManager, IPopupNotificationsQueue popupNotificationQueue)
        {
            mUndoManager = undoManager;
            mItemsManager = itemsManager;
            mPopupNotificationsQueue = popupNotificationQueue;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The key must match the one read in OnExecute, or the menu shows a command that does
            // nothing.
            if (DataBuffer.ContainsData("ConnecterAssetTagsData"))
            {
                return new CommandStatus("Paste Tags", CommandAvailability.Enabled);
            }

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            ConnecterAssetTagsData tagsData = null;

            // The buffer may have changed since GetStatus ran, so if the read fails the command
            // does nothing.
            if (DataBuffer.TryGet("ConnecterAssetTagsData", out tagsData))
            {
                // ToArray takes a fixed copy of the selection, because the items are enumerated
                // again later by the action and by Count().
                var itemsToProcess = ctx.SelectedItems.Select(r => r.Result).ToArray();
                ProcessData(tagsData, itemsToProcess);
            }
        }

        private async void ProcessData(ConnecterAssetTagsData data, IEnumerable<IBaseItem> items)
        {
            try
            {
                var action = new AddAssetTagsAction(mItemsManager, mPopupNotificationsQueue, new AddAssetTagsActionParams(data.Tags, items));
                AddAssetTagsActionResult result = await action.ExecuteAsync().ConfigureAwait(false);

                // If every item failed, nothing is registered for undo and no notification is
                // shown.
                if (!result.HaveAllTaggingFailed)
                {
                    mUndoManager.RegisterActionAsync(action);

                    PushNotification(items, action);
                }
            }
            catch (System.Exception ex)
            {
                // Nothing awaits this method, so an exception here must not leave it.
                sybelio.Diagnostics.Log.Error(ex, "Error while pasting tags");
            }

        }

        private void PushNotification(IEnumerable<IBaseItem> items, AddAssetTagsAction action)
        {
            // The count covers all selected items, even those whose tagging failed. The button
            // passes this action's ActionInfo to UndoIfActionMatchesAsync.
            mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton(
                PopupNotificationMessages.Tags.GetAssetsTagged(items.Count()),
                "UNDO",
                () => mUndoManager.UndoIfActionMatchesAsync(action.ActionInfo)));
        }
    }
}
