/*
 * Opens the Windows file properties dialog for the right-clicked item through a native call.
 */
namespace Connecter.Model.Items
{
    using System;
    using System.ComponentModel.Composition;
    using Connecter.Model.BusinessObjects;
    using sybelio.Diagnostics;
    using sybelio.Native;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class ShowFileProperties : ItemsContextMenuCommandBase
    {
        public override string ID => "ShowFileProperties";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.ShowFileProperties;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.WindowsOperations;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Offered for a selection of one item or none. Even then, a target whose file is
            // missing on disk makes it NotAvailable.
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }

            var isMissingInFS = ctx.Target.Item.IsFileMissingInFS;
            var availability = isMissingInFS ?
                CommandAvailability.NotAvailable :
                CommandAvailability.Enabled;
            return new CommandStatus("Properties", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            IBaseItem item = ctx.Target.Item;
            // Any exception from the native call is logged together with the item and is not
            // rethrown, so it does not propagate out of the menu action.
            try
            {
                NativeMethods.ShowFileProperties(item.FilePath.FullPath);
            }
            catch (Exception e)
            {
                Log.Error(e, "exception while trying to open windows properties for: {0}", item);
            }
        }
    }
}
