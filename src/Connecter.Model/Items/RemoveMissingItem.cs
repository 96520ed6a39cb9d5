/*
 * A shared MEF context-menu command that uncatalogues selected items whose files are missing from
 * the file system. GetStatus enables it only when no selected item has its file present. OnExecute
 * first checks the uncatalogue permission and then asks for confirmation. After a Yes, it starts
 * an asynchronous uncatalogue of the missing items and reports any failure through the log and an
 * error dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class RemoveMissingItem : ItemsContextMenuCommandBase
    {
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;

        public override string ID
        {
            get { return "RemoveMissingItem"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.RemoveMissingItem; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.Other; }
        }

        [ImportingConstructor]
        public RemoveMissingItem(IItemsManager itemsManager, IMessageDialog messageDialog, IPermissionsManager permissionsManager)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mPermissionsManager = permissionsManager;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {

            // Enabled only if every selected item is missing; an empty selection also counts as
            // enabled, because Any returns false for it.
            var availability = ctx.SelectedItems.Any(r => !r.Result.IsFileMissingInFS) ? CommandAvailability.NotAvailable : CommandAvailability.Enabled;
            return new CommandStatus("Remove", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The permission check comes before the confirmation dialog, so a user without rights
            // never sees the question.
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.UncatalogueItems))
            {
                mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return;
            }

            // Filters again so only missing items are passed on. ToArray materializes the list so
            // the count and the uncatalogue call use the same items.
            var itemObjects = ctx.SelectedItems
                .Select(r => r.Result)
                .Where(r => r.IsFileMissingInFS).ToArray();
            int itemsCount = itemObjects.Count();

            // The wording follows the filtered count: 1 gives the singular question, and any other
            // count gives the plural.
            var questionText = itemsCount == 1 ? "Remove this missing file?" : "Remove missing files?"; 
            var result = mMessageDialog.ShowQuestion(questionText, "Remove", "Don't remove", false, "Cancel");
          
            // Only Yes proceeds; "Don't remove" and Cancel both leave the items untouched.
            if (result == MessageDialogResult.Yes)
            {
                // The chain is not awaited, so OnExecute returns right away. A failure is logged
                // and reported with a message worded by the count captured above.
                mItemsManager.UncatalogueItemsAsync(itemObjects).CaptureContext()
                    .OnError(x =>
                        {
                            Log.Error(x, "exception while trying to delete catalogued items");
                            var text = itemsCount == 1 ? "Could not remove this file :/" : "Could not remove files :/";
                            mMessageDialog.ShowError(text, "OK");
                        });
            }
        }
    }
}
