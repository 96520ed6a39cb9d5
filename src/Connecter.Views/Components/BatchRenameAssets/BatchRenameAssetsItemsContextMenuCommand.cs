/*
 * Adds "Batch Rename Assets" to the items context menu. The command is available only when the
 * context holds more than one non-missing item, and running it hands those items to the shared
 * presenter service, which opens the rename window.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Diagnostics;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Components.BatchRenameAssets
{
    /// <summary>
    /// Shared means one instance serves every context menu.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class BatchRenameAssetsItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        private readonly IBatchRenameAssetsPresenterService mBatchRenameAssetsPresenterService;

        public override double OrderingPriority { get { return 140; } }

        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations; } }

        [ImportingConstructor]
        public BatchRenameAssetsItemsContextMenuCommand(IBatchRenameAssetsPresenterService batchRenameAssetsPresenterService)
            : base(new ItemsContextMenuCommandShortcutConfiguration(CommandShortcuts.BatchRenameAssets, ItemsContextMenuCommandShortcutHandling.Normal))
        {
            mBatchRenameAssetsPresenterService = batchRenameAssetsPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Count() walks the whole enumeration. One non-missing item, for example, gives 1,
            // which is not greater than 1, so the entry is hidden.
            if (ctx.EnumerateAllNonMissingItems().Count() > 1)
            {
                return CommandStatus.Enabled("Batch Rename Assets");
            }

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mBatchRenameAssetsPresenterService.Show(ctx.GetAllNonMissingItems());
        }
    }
}
