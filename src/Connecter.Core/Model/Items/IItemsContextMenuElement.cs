/*
 * Orderable menu element identified by an ID and a command type.
 */
namespace Connecter.Model.Items
{
  public interface IItemsContextMenuElement : IOrderable
  {
    string ID { get; }

    ItemsContextMenuCommandType CommandType { get; }
  }
}
