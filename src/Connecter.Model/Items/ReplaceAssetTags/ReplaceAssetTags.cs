/*
 * Replaces the tags of the selected items with tags taken from a shared data buffer under the key
 * "ConnecterAssetTagsData". GetStatus enables the command only when that buffer entry exists and
 * at least one selected item has tags. OnExecute reads the buffer and passes the selected items to
 * ProcessData, which runs a ReplaceAssetTagsAction through the items manager. Unless every tagging
 * failed, the action is registered for undo and a popup offers an UNDO button.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items.ReplaceAssetTags
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ReplaceAssetTags : ItemsContextMenuCommandBase
    {
        private readonly IUndoManager mUndoManager;
        private readonly IItemsManager mItemsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        public override String ID { get { return "ReplaceAssetTags"; } }
        public override Double OrderingPriority { get { return ItemsContextMenuCommandsOrdering.ReplaceAssetTags; } }
        public override ItemsContextMenuCommandType CommandType { get { return (ItemsContextMenuCommandType.Tags | ItemsContextMenuCommandType.Tags); } }



        [ImportingConstructor]
        public ReplaceAssetTags(IUndoManager undoManager, IItemsManager itemsManager, IPopupNotificationsQueue popupNotificationQueue)
        {
            mUndoManager = undoManager;
            mItemsManager = itemsManager;
            mPopupNotificationsQueue = popupNotificationQueue;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Both conditions must hold. An empty selection makes Any false, so the command is not
            // available.
            if(DataBuffer.ContainsData("ConnecterAssetTagsData") && 
               ctx.SelectedItems.Any(r => r.Result.HasTags))
                return new CommandStatus("Replace Tags", CommandAvailability.Enabled);
            return CommandStatus.NotAvailable;
        }

        #region Private Methods
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            ConnecterAssetTagsData connecterAssetsTagsData;
            // If the entry is missing or not of this type, nothing happens.
            if (DataBuffer.TryGet<ConnecterAssetTagsData>("ConnecterAssetTagsData", out connecterAssetsTagsData))
            {
                // Every selected item is passed, including items without tags.
                IBaseItem[] items = ctx.SelectedItems.Select(r => r.Result).ToArray();
                ProcessData(connecterAssetsTagsData, items);
            }
        }

        private async void ProcessData(ConnecterAssetTagsData data, IEnumerable<IBaseItem> items)
        {
            var replaceAssetTagsAction = new ReplaceAssetTagsAction(mItemsManager, new ReplaceAssetTagsParams(data.Tags, items));
            // ConfigureAwait(false) means the rest of this method may run off the calling context.
            var replaceAssetTagsResult = await replaceAssetTagsAction.ExecuteAsync().ConfigureAwait(false);

            // A partial success still counts. Only when all tagging failed is there no undo
            // registration and no popup.
            if (!replaceAssetTagsResult.HaveAllTaggingFailed)
            {
                mUndoManager.RegisterActionAsync(replaceAssetTagsAction);

                mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton("TAGS REPLACED", "UNDO", () =>
                                                                                        {
                                                                                            // The action's ActionInfo is passed so the undo
                                                                                            // manager can check it against the action it holds
                                                                                            // before undoing.
                                                                                            mUndoManager.UndoIfActionMatchesAsync(replaceAssetTagsAction.ActionInfo);
                                                                                        }, false));
            }
        }
        #endregion
    }
}
