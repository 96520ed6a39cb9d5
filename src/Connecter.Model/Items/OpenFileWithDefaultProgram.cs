/*
 * Context-menu command that opens each selected item's file in the program Windows associates with
 * it, enabled while at least one selected file still exists on disk.
 */
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class OpenFileWithDefaultProgram : ItemsContextMenuCommandBase
    {
        public override string ID => "OpenFileWithDefaultProgram";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.OpenFileWithDefaultProgram;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.OpenAsset;

        public OpenFileWithDefaultProgram() : base(CommandShortcuts.Open)
        {
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // NotAvailable only when every selected file is missing; an empty selection also makes
            // All true and so gives NotAvailable.
            var availability = ctx.SelectedItems.All(i => i.Result.IsFileMissingInFS) ? CommandAvailability.NotAvailable : CommandAvailability.Enabled;
            return new CommandStatus("Open", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var item in ctx.SelectedItems)
            {
                // Missing files in a mixed selection are still passed here, and the call's result
                // is not checked, so the loop goes on to every item.
                WindowsUtils.TryOpenFileWithDefaultProgram(item.Result.FilePath);
            }
        }
    }
}
