/*
 * Contract for a stacker with an ID and stack type that creates stacks from supply results or
 * tries to add an item to existing stacks.
 */
using System.Collections.Generic;
using Connecter.Model;

namespace Connecter.ViewModels.Gallery
{
  internal interface IItemsStacker
  {
    string ID { get; }
    ItemsStackType StackType { get; }
    ItemsStack CreateStack(ItemSupplyResult supplyResult);
    bool TryStackItem(ItemSupplyResult item, IEnumerable<ItemsStack> stacks);
  }
}
