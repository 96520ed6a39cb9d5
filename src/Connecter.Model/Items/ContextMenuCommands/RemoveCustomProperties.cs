/*
 * Removes all custom properties from the selected items, and is listed only when at least one
 * selected item has any. Execution first checks that the properties manager is available and that
 * the user may manage item properties, showing a dialog and stopping if either check fails. It
 * then collects the items that actually carry properties and hands them to an async routine. That
 * routine asks for confirmation, removes the properties and reports the outcome as a popup
 * notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.Items.ContextMenuCommands
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RemoveCustomProperties : ItemsContextMenuCommandBase
    {
        readonly IMessageDialog mMessageDialog;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        readonly IItemCustomPropertiesManager mItemCustomPropertiesManager;

        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.CustomProperties; } }
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.RemoveCustomProperties;

        [ImportingConstructor]
        public RemoveCustomProperties(IMessageDialog messageDialog, IPopupNotificationsQueue popupNotificationsQueue, IItemCustomPropertiesManager itemCustomPropertiesManager)
        {
            mMessageDialog = messageDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemCustomPropertiesManager = itemCustomPropertiesManager;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Any selected item with at least one custom property enables the entry; an empty
            // selection, or one where no item has properties, yields NotAvailable.
            if (ctx.SelectedItems.Any(s => s.Result.CustomProperties.Any()))
                return CommandStatus.Enabled("Remove Custom Properties");

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            if (!mItemCustomPropertiesManager.IsAvailable)
            {
                mMessageDialog.ShowCustomPropertiesNotAvailableMessageAsync();
                return;
            }

            if (!mItemCustomPropertiesManager.HasPermissionsToManageItemProperties)
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
                return;
            }

            // Items without custom properties are filtered out, so the manager only receives items
            // with something to remove; ToArray materializes the list before the awaited
            // confirmation dialog.
            var items = ctx.SelectedItems.Select(r => r.Result).Where(r => r.CustomProperties.Any()).ToArray();

            RemoveCustomPropertiesFromItems(items);
        }

        /// <summary>
        /// Because the method is async void, OnExecute returns before the user answers. Exceptions
        /// from the dialog or from the removal are caught here, logged, and reported with a generic
        /// error popup.
        /// </summary>
        private async void RemoveCustomPropertiesFromItems(IReadOnlyList<IBaseItem> items)
        {
            try
            {
                MessageDialogResult result = await mMessageDialog.ShowQuestionWithWarningAsync("Are you sure you want to remove all custom properties from the current selection?\nThere’s no undo!", "Yes, Delete", "Cancel");
                // Any answer other than Yes, including Cancel, leaves the items untouched and
                // shows no notification.
                if (result == MessageDialogResult.Yes)
                {
                    await mItemCustomPropertiesManager.RemoveCustomPropertiesFromItemsAsync(items);
                    mPopupNotificationsQueue.PushNotification("Property successfully deleted.");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while removing custom previews");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }
    }
}
