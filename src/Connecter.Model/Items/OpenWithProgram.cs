/*
 * Context-menu command that runs Windows' Open With for the full path of a single item's file.
 */
using System.ComponentModel.Composition;

// ReSharper disable InconsistentNaming
namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class OpenWithProgram : ItemsContextMenuCommandBase
    {
        public override string ID => "OpenWithProgram";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.OpenWithProgram;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.OpenAsset;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Only a single selection qualifies. Beyond that, availability depends only on whether
            // the target's file exists, and a missing file gives NotAvailable rather than
            // Disabled.
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }
            var availability = ctx.Target.Item.IsFileMissingInFS ? CommandAvailability.NotAvailable : CommandAvailability.Enabled;
            return new CommandStatus("Open With", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Acts on ctx.Target.Item, the same item GetStatus checked, not on the SelectedItems
            // list.
            WindowsUtils.TryRunOpenWith(ctx.Target.Item.FilePath.FullPath);
        }
    }
}
