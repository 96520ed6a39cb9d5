/*
 * Two plain holders carry item and stack changes between callers. StackingStateChange groups added
 * and removed supply results and stacks, and RemoveItemsResult records the stacks and items to
 * drop plus the items taken from dismantled stacks that must be added back. Neither type runs any
 * logic of its own.
 */
using System.Collections.Generic;

using Connecter.Model;

namespace Connecter.ViewModels
{
    internal class StackingStateChange
    {
        public IEnumerable<ItemSupplyResult> AddedItems { get; private set; }
        public IEnumerable<ItemSupplyResult> RemovedItems { get; private set; }
        public IEnumerable<ItemsStack> AddedStacks { get; private set; }
        public IEnumerable<ItemsStack> RemovedStacks { get; private set; }

        /// <summary>
        /// Keeps the four sequences exactly as given, with no null checks and no copying, so a lazy
        /// query is evaluated again each time it is enumerated.
        /// </summary>
        public StackingStateChange(
            IEnumerable<ItemSupplyResult> itemsToAdd,
            IEnumerable<ItemSupplyResult> itemsToRemove,
            IEnumerable<ItemsStack> stacksToAdd,
            IEnumerable<ItemsStack> stacksToRemove)
        {
            AddedItems = itemsToAdd;
            RemovedItems = itemsToRemove;
            AddedStacks = stacksToAdd;
            RemovedStacks = stacksToRemove;
        }
    }
    
    internal class RemoveItemsResult
    {
        public readonly IEnumerable<ItemsStack> StacksToRemove;
        public readonly IEnumerable<ItemSupplyResult> ItemsToRemove;
        public readonly IEnumerable<ItemSupplyResult> ItemsFromDisasembledStacksToAdd;

        /// <summary>
        /// The itemsFromKilledStacksToAdd argument fills ItemsFromDisasembledStacksToAdd, and every
        /// field is readonly, so all three are fixed once the object is built.
        /// </summary>
        public RemoveItemsResult(IEnumerable<ItemsStack> stacksToRemove, IEnumerable<ItemSupplyResult> itemsToRemove, IEnumerable<ItemSupplyResult> itemsFromKilledStacksToAdd)
        {
            this.StacksToRemove = stacksToRemove;
            this.ItemsToRemove = itemsToRemove;
            this.ItemsFromDisasembledStacksToAdd = itemsFromKilledStacksToAdd;
        }
    }
}
