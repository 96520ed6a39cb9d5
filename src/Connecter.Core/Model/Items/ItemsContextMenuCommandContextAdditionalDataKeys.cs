/*
 * Key name under which a command context's additional data holds the context menu client.
 */
namespace Connecter.Model.Items
{
  public static class ItemsContextMenuCommandContextAdditionalDataKeys
  {
    public const string ContextMenuClient = "ContextMenuClient";
  }
}
