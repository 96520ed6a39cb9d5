/*
 * How a command was triggered: KeyPress is 0, MouseDoubleClick 1, ContextMenu 2 and AssetDetail 3.
 */
namespace Connecter.Model.Items
{
  public enum ItemsContextMenuCommandExecutionContext
  {
    KeyPress = 0,
    MouseDoubleClick,
    ContextMenu,
    AssetDetail
  }
}
