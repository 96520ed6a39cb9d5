/*
 * Deletes the selected items' files through the delete-items application service and binds two
 * shortcuts through the base constructor. GetStatus hides the entry whenever any selected item's
 * file is already missing from the file system, and OnExecute then passes the whole selection
 * unfiltered.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Deletes selected file from the file system.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DeleteFileFromFS : ItemsContextMenuCommandBase
    {
        private readonly IDeleteItemsApplicationService mDeleteItemsApplicationService;

        public override string ID { get { return "DeleteFile"; } }
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.DeleteFileFromFS;
        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations | ItemsContextMenuCommandType.WindowsOperations; } }

        [ImportingConstructor]
        public DeleteFileFromFS(IDeleteItemsApplicationService deleteItemsApplicationService)
            : base(CommandShortcuts.DeleteFile, CommandShortcuts.SendFileToRecybleBin)
        {
            mDeleteItemsApplicationService = deleteItemsApplicationService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // A single missing file makes the whole entry NotAvailable instead of skipping that
            // one item; for example, with three items selected and one file missing, no Delete
            // entry appears.
            var availability = ctx.SelectedItems.Any(i => i.Result.IsFileMissingInFS) ? CommandAvailability.NotAvailable : CommandAvailability.Enabled;

            return new CommandStatus("Delete", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var items = ctx.SelectedItems.Select(r => r.Result).ToArray();
            // The whole selection is passed, since GetStatus has already ruled out missing files;
            // the returned task is not awaited.
            mDeleteItemsApplicationService.DeleteAsync(items);
        }
    }
}
