/*
 * A context-menu command for uncataloguing the catalogued items in a selection. It is shown only
 * when the internal-features flag is on and at least one selected item is catalogued. OnExecute
 * asks for confirmation asynchronously and then passes only the catalogued items to the items
 * manager.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Model.Items
{
    class UncatalogItems : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// The label shown when the command is enabled.
        /// </summary>
        const string Title = "(INT) Uncatalog Assets";

        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;

        public override string ID
        {
            get { return "UncatalogItem"; }
        }

        public override double OrderingPriority
        {
            // The largest possible double, so no other command's ordering priority exceeds it.
            get { return double.MaxValue; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.Other; }
        }

        [ImportingConstructor]
        public UncatalogItems(IItemsManager itemsManager, IMessageDialog messageDialog)
        {
            this.mItemsManager = itemsManager;
            this.mMessageDialog = messageDialog;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The internal-features flag is checked first; when it is off, the selection is not
            // inspected.
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // One catalogued item in the selection is enough to enable the command.
            if (ctx.SelectedItems.Any(s => s.Result.IsCatalogued))
            {
                return CommandStatus.Enabled(Title);
            }
            else
            {
                return CommandStatus.NotAvailable;
            }
        }

        /// <summary>
        /// OnExecute is async void, so the caller cannot observe its completion or exceptions.
        /// Everything is wrapped in the try below for that reason.
        /// </summary>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of the method continue off the original
                // synchronization context.
                var result = await this.mMessageDialog.ShowQuestionAsync("Uncatalog Assets?", "Yes", "No").ConfigureAwait(false);


                if (result == MessageDialogResult.Yes)
                {
                    // Filters out uncatalogued items, which the selection may contain because
                    // GetStatus needs only one catalogued item.
                    var itemObjects = ctx.SelectedItems
                         .Select(r => r.Result)
                         .Where(r => r.IsCatalogued).ToArray();

                    await mItemsManager.UncatalogueItemsAsync(itemObjects).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
