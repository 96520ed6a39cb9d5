/*
 * Context-menu command that shows each selected item's file in Windows Explorer, enabled whenever
 * at least one selected file exists on disk.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class OpenInExplorer : ItemsContextMenuCommandBase
    {
        public override string ID => "OpenInExplorer";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.OpenInExplorer;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.LocateAsset;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // NotAvailable only when every selected file is missing, which includes an empty
            // selection because All is true for it.
            var availability = ctx.SelectedItems.All(i => i.Result.IsFileMissingInFS) ? CommandAvailability.NotAvailable : CommandAvailability.Enabled;
            return new CommandStatus("Open in Explorer", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            foreach (var item in ctx.SelectedItems)
            {
                // Exceptions are caught per item and discarded, so one failing path does not stop
                // the remaining items. Missing files in a mixed selection are still attempted.
                try
                {
                    WindowsUtils.OpenFileInExplorer(item.Result.FilePath.FullPath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
