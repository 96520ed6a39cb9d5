/*
 * A context menu element that executes and reports its status for a given context.
 */
namespace Connecter.Model.Items
{
  public interface IItemsContextMenuCommand : IItemsContextMenuCommandBase, IItemsContextMenuElement
  { 
    CommandStatus GetStatus( ItemsContextMenuCommandContext ctx );
  }
}
