/*
 * Copies the full file path of the right-clicked item to the clipboard.
 */
namespace Connecter.Model.Items
{
    using System.ComponentModel.Composition;
    using Connecter.Model.BusinessObjects;
    using System.Windows;
       
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyFileFullPath : ItemsContextMenuCommandBase
    {              
        public override string ID => "CopyFilePath";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.CopyFileFullPath;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.WindowsOperations;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Offered for a selection of one item or none. Two or more hide it, since execution
            // copies only the target item's path.
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }
            else
            {
                return CommandStatus.Enabled("Copy Full Path");
            }
        }        

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The path is read from ctx.Target.Item, not from SelectedItems, so the command also
            // works with an empty selection.
            IBaseItem item = ctx.Target.Item;
            ClipboardService.CopyStringToClipboard(item.FilePath.FullPath);
        }        
    }    
}
