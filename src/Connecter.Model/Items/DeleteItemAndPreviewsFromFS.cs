/*
 * Deletes the selected items' files together with their custom previews. It uses the same
 * delete-items service as plain deletion, but calls its DeleteItemsAndPreviewsAsync operation. The
 * entry appears only when no selected file is missing and at least one selected item has custom
 * previews. Its label is singular when a single item is targeted and plural otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Deletes selected file from the file system and also previews from the Connecter.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DeleteItemAndPreviewsFromFS : ItemsContextMenuCommandBase
    {
        private readonly IDeleteItemsApplicationService mDeleteItemsApplicationService;

        public override string ID { get { return "DeleteAssetAndPreviews"; } }
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.DeleteAssetAndPreviewsFromFS;
        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations | ItemsContextMenuCommandType.WindowsOperations; } }
      
        [ImportingConstructor]
        public DeleteItemAndPreviewsFromFS(IDeleteItemsApplicationService deleteItemsApplicationService)
        {
            mDeleteItemsApplicationService = deleteItemsApplicationService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Missing files are checked first, so a selection with previews but one missing file
            // still gets NotAvailable; with no missing files, one item whose CustomPreviewsCount
            // is above zero is enough to enable the entry.
            if (ctx.SelectedItems.Any(i => i.Result.IsFileMissingInFS))
                return CommandStatus.NotAvailable;

            if (ctx.SelectedItems.Any(i => i.Result.CustomPreviewsCount > 0))
                return CommandStatus.Enabled(GetTitle(ctx));

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The items come from GetAllNonMissingItems rather than straight from SelectedItems,
            // and the returned task is not awaited.
            mDeleteItemsApplicationService.DeleteItemsAndPreviewsAsync(ctx.GetAllNonMissingItems());
        }

        private String GetTitle(ItemsContextMenuCommandContext ctx)
        {
            return ctx.TargetsSingleItem ? "Delete Asset and Previews" : "Delete Assets and Previews";
        }
    }
}
