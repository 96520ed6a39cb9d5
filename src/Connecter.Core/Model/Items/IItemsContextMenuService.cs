/*
 * Item context menu service that can also unregister a command by ID, synchronously or
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemsContextMenuService : IContextMenuService<IItemsContextMenuElement>
  {
    void UnregisterCommandWithID( string commandID );

    Task UnregisterCommandWithIDAsync( string commandID );
  }
}
