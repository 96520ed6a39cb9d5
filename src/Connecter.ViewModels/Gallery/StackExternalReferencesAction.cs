/*
 * Builds stacks from reference relations between supplied items. Items whose ReferencingItems is
 * empty become heads of new ExternalReferences stacks. Then each item with references joins the
 * first known stack whose first item is among them. Known stacks include the available stacks, so
 * items can also join those. New stacks that end with only their head are dropped, and their heads
 * are returned as unreferenced items.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Connecter.ViewModels.Gallery
{
    class StackExternalReferencesAction
    {
        readonly IEnumerable<ItemSupplyResult> mSupplyResults;
        /// <summary>
        /// Starts as a copy of the available stacks and grows with each new stack. Every stack must
        /// hold at least one item, because heads are read with First.
        /// </summary>
        readonly List<ItemsStack> mAllStacks;
        readonly CancellationToken mCancellation;

        public StackExternalReferencesAction(IEnumerable<ItemsStack> availableStacks, IEnumerable<ItemSupplyResult> supplyResults, CancellationToken cancellation)
        {
            mSupplyResults = supplyResults;
            mCancellation = cancellation;
            mAllStacks = new List<ItemsStack>(availableStacks);
        }

        public StackItemsResult Execute()
        {
            try
            {
                var resultStacks = new List<ItemsStack>();
                foreach (var supplyResult in mSupplyResults.Where(r => r.ReferencingItems.IsEmpty()))
                {
                    // Skips an item that already heads a known stack, so no second stack is made
                    // for it.
                    if (mAllStacks.Any(s => s.Items.First().Result == supplyResult.Result))
                    {
                        continue;
                    }

                    var stack = new ItemsStack(ItemsStackType.ExternalReferences, supplyResult);
                    resultStacks.Add(stack);
                    mAllStacks.Add(stack);
                }

                foreach (var supplyResult in mSupplyResults.Where(r => r.ReferencingItems.Any()))
                {
                    // Cancellation is checked once per referencing item, between joins.
                    mCancellation.ThrowIfCancellationRequested();
                    ProcessItem(supplyResult);
                }

                // Only stacks created here are checked. An available stack that gained no items is
                // left alone.
                var stacksWithOneItem = resultStacks.Where(s => s.Items.Count == 1).ToArray();
                var unreferencedItems = stacksWithOneItem.Select(s => s.Items.First()).ToArray();
                resultStacks.RemoveRange(stacksWithOneItem);
                return new StackItemsResult(resultStacks, unreferencedItems);
            }
            catch (Exception)
            {
                throw;
            }
        }

        void ProcessItem(ItemSupplyResult supplyResult)
        {
            var stack = TryFindStackForItem(supplyResult);
            if (stack != null)
            {
                stack.AddItem(supplyResult);
            }
        }

        ItemsStack TryFindStackForItem(ItemSupplyResult supplyResult)
        {
            // The first stack in list order wins, so available stacks take precedence over newly
            // created ones.
            return mAllStacks.FirstOrDefault(s => supplyResult.ReferencingItems.Contains(s.Items.First().Result));
        }
    }
}
