/*
 * Groups supplied items into stacks by running the enabled stackers in a fixed order: PBR maps,
 * version and variant, image resolution, then name. Each stacker sees only the items still
 * unstacked. An item either joins a stack tagged with that stacker's ID or starts a new one. After
 * each pass, new stacks holding a single item are dissolved and their items go to the next
 * stacker. Items that joined stacks passed in from outside appear in neither list of the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter;

namespace Connecter.ViewModels.Gallery
{
  internal class StackItemsAction
  {
    private readonly IEnumerable<ItemSupplyResult> mSupplyResults;

    private readonly List<ItemsStack> mAllStacks;

    private readonly CancellationToken mCancellation;

    private readonly List<IItemsStacker> mStackers = new List<IItemsStacker>();

    public StackItemsAction(IFilenameAnalizer filenameAnalizer, IEnumerable<ItemsStack> availableStacks, IEnumerable<ItemSupplyResult> supplyResults, StackingSettings stackingSettings, CancellationToken cancellation)
    {
      this.mSupplyResults = supplyResults;
      this.mCancellation = cancellation;

      // A copy, so adding and removing stacks during Execute leaves the caller's collection
      // untouched.
      mAllStacks = new List<ItemsStack>(availableStacks);


      if (stackingSettings.StackByPbrTextures)
      {
        mStackers.Add(new PbrMapsItemsStacker(filenameAnalizer));
      }
      if (stackingSettings.StackByVersionAndVariants)
      {
        mStackers.Add(new ByVersionAndVariantStacker(filenameAnalizer));
      }
      if (stackingSettings.StackByImageResolution)
      {
        mStackers.Add(new ByImageResolutionStacker(filenameAnalizer));
      }
      if (stackingSettings.StackByName)
      {
        mStackers.Add(new ByNameItemsStacker(stackingSettings));
      }
    }

    public StackItemsResult Execute()
    {
      if (mStackers.Count == 0)
      {
        // With no stacker enabled, every item is returned unstacked.
        return new StackItemsResult(Enumerable.Empty<ItemsStack>(), this.mSupplyResults);
      }

      List<ItemsStack> newStacks = new List<ItemsStack>();
      IEnumerable<ItemSupplyResult> nonStackedItems = this.mSupplyResults;

      for (int i = 0; i < mStackers.Count; ++i)
      {
        IItemsStacker stacker = mStackers[i];

        foreach (ItemSupplyResult supplyResult in nonStackedItems)
        {
          // Checked before each item; cancelling throws out of Execute with no result.
          mCancellation.ThrowIfCancellationRequested();

          ProcessItem(stacker, supplyResult, newStacks);
        }
        {
          // For example, with items A, B and C under the name stacker: A creates S1, B joins S1
          // and C creates S2. S2 holds one item and is dissolved, so only C moves on to the next
          // stacker, while S1 stays.
          var createdSingleItemStacks = newStacks.Where((s) => s.Items.Count == 1).ToArray();
          nonStackedItems = createdSingleItemStacks.Select((s) => s.Items.First()).ToArray();
          newStacks.RemoveRange(createdSingleItemStacks);
          // Dissolved stacks are also removed from the candidate list, so later stackers cannot
          // add to them.
          mAllStacks.RemoveRange(createdSingleItemStacks);
        }
      }

      return new StackItemsResult(newStacks, nonStackedItems);
    }

    private void ProcessItem(IItemsStacker stacker, ItemSupplyResult supplyResult, List<ItemsStack> newStacks)
    {
      // Only stacks tagged by this stacker are candidates. That includes stacks passed in and
      // stacks created earlier in this run.
      IEnumerable<ItemsStack> stacksToCheck = mAllStacks.Where((s) => s.AdditionalData.Exists(stacker.ID));
      bool stackedSucessfully = stacker.TryStackItem(supplyResult, stacksToCheck);

      if (!stackedSucessfully)
      {
        ItemsStack createdStack = stacker.CreateStack(supplyResult);

        // The key marks the stack as this stacker's, so later items can find it above; the value
        // is not used here.
        createdStack.AdditionalData.SetString(stacker.ID, null);

        newStacks.Add(createdStack);
        mAllStacks.Add(createdStack);
      }
    }
  }
}
