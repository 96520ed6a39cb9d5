/*
 * Sends the full paths of the selected items' files to the clipboard as a cut through
 * ClipboardService.CutFiles, and binds the Cut shortcut through the base constructor.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Connecter.Model.Items
{
  [Export(typeof(IItemsContextMenuCommand))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class CutFilesToClipboard : ItemsContextMenuCommandBase
  {
    public override string ID { get { return "CutFiles"; } }
    public override double OrderingPriority => ItemsContextMenuCommandsOrdering.CutFiles;
    public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations | ItemsContextMenuCommandType.WindowsOperations; } }

    public CutFilesToClipboard() : base(CommandShortcuts.Cut)
    {
    }

    public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
    {
      // Always enabled, with no check on what the selection contains or on missing files.
      return CommandStatus.Enabled("Cut");
    }

    protected override void OnExecute(ItemsContextMenuCommandContext ctx)
    {
      var files = ctx.SelectedItems.Select(i => i.Result.FilePath.FullPath).ToArray();
      ClipboardService.CutFiles(files);
    }
  }
}
