/*
 * Says whether it serves a supply type and whether the action is cachable, and creates the action
 * from the current state.
 */
namespace Connecter.Model.Items
{
  public interface IItemsSupplyActionDescriptor
  {
    bool IsActionCachable { get; }

    bool CanCreateAction( ItemsSupplyType supplyType );

    IItemsSupplyAction Create( ICurrentStateService state );
  }
}
