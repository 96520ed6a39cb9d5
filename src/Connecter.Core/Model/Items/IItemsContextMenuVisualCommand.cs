/*
 * A command with an icon resource name and a visual status for each context.
 */
namespace Connecter.Model.Items
{
  public interface IItemsContextMenuVisualCommand : IItemsContextMenuCommandBase
  {
    string IconResourceName { get; }

    ItemsContextMenuVisualCommandStatus GetStatus( ItemsContextMenuCommandContext ctx );
  }
}
