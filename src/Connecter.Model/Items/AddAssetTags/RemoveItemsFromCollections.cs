/*
 * Provides a shared, exported context-menu command that removes the selected items from every
 * collection currently selected in the current-state service. Its availability and title come from
 * that collection selection rather than from the item selection. When run, it hands both lists to
 * the collections manager and reports any failure through the log and a popup notification.
 */
using Connecter.Model.Items;
using sybelio.Diagnostics;
using System.ComponentModel.Composition;

namespace Connecter.Model.Items.AddAssetTags
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RemoveItemsFromCollections : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Menu title used when exactly one collection is selected; the plural title below is used
        /// for two or more.
        /// </summary>
        public const string RemoveFromSingleCollection = "Remove from Collection";
        public const string RemoveFromMultipleCollections = "Remove from Collections";

        readonly ICurrentStateService mCurrentStateService;
        readonly IItemCollectionsManager mItemCollectionsManager;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        public override string ID => "RemoveItemsFromCollections";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.RemoveItemsFromCollections;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.Collections;

        [ImportingConstructor]
        public RemoveItemsFromCollections(ICurrentStateService currentStateService, IItemCollectionsManager itemCollectionsManager, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mCurrentStateService = currentStateService;
            mItemCollectionsManager = itemCollectionsManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        /// <summary>
        /// Only the collection selection decides the result: with no collection selected the
        /// command is not available, whichever items the context holds.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(mCurrentStateService.CollectionsSelection.HasItems)
            {
                // Example: three selected collections give a Count of 3, so the menu shows the
                // plural title.
                return CommandStatus.Enabled(mCurrentStateService.CollectionsSelection.Count == 1 ? RemoveFromSingleCollection : RemoveFromMultipleCollections);
            }
            return CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                var itemsToRemove = ctx.GetSelectedItems();
                // Read when the command runs, so it uses the collections selected at that moment,
                // not those selected when the status was computed.
                var collectionsFromWhichToRemove = mCurrentStateService.CollectionsSelection.Items;

                // Because the await is inside the try, a failure from the manager's task reaches
                // the catch below.
                await mItemCollectionsManager.RemoveItemsFromCollectionsAsync(itemsToRemove, collectionsFromWhichToRemove).ConfigureAwait(false);                
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Error whle removing items from collections");
                // Besides logging, the user sees a generic error popup; the exception is not
                // rethrown.
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

    }
}
