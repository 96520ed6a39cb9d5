/*
 * Holds what StackItemsAction returns: the stacks it created and the items that were left in no
 * stack.
 */
using System.Collections.Generic;
using Connecter.Model;

namespace Connecter.ViewModels.Gallery
{
  internal class StackItemsResult
  {
    public IEnumerable<ItemsStack> NewStacks { get; private set; }

    public IEnumerable<ItemSupplyResult> NonStackedItems { get; private set; }

    public StackItemsResult(IEnumerable<ItemsStack> newStacks, IEnumerable<ItemSupplyResult> nonStackedItems)
    {
      NewStacks = newStacks;
      NonStackedItems = nonStackedItems;
    }
  }
}
