/*
 * Puts the full paths of the selected items' files on the clipboard as a file copy, using the
 * static ClipboardService, and binds the Copy shortcut through the base constructor.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class CopyFilesToClipboard : ItemsContextMenuCommandBase
    {
        public override string ID { get { return "CopyFiles"; } }
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.CopyFiles;
        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations | ItemsContextMenuCommandType.WindowsOperations; } }

        public CopyFilesToClipboard() : base(CommandShortcuts.Copy)
        {
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The entry is enabled unconditionally, even when a selected file is missing from the
            // file system, so every selected path goes to the clipboard.
            return new CommandStatus("Copy", CommandAvailability.Enabled);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var files = ctx.SelectedItems.Select(i => i.Result.FilePath.FullPath).ToArray();
            ClipboardService.CopyFilesToClipboard(files);
        }
    }
}
