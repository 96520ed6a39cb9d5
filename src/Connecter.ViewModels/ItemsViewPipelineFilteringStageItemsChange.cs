/*
 * Bundles one change to a filtered item set: the full set after the change together with the items
 * the change added and removed.
 */
using System.Collections.Immutable;
using Connecter.Model;

namespace Connecter.ViewModels
{
	internal class ItemsViewPipelineFilteringStageItemsChange
	{
		#region Properties
		public ImmutableArray<ItemSupplyResult> ItemsSnapshot { get; private set; }
		public ImmutableArray<ItemSupplyResult> AddedItems { get; private set; }
		public ImmutableArray<ItemSupplyResult> RemovedItems { get; private set; }
		#endregion

		#region Constructors
		public ItemsViewPipelineFilteringStageItemsChange(ImmutableArray<ItemSupplyResult> itemsSnapshot, ImmutableArray<ItemSupplyResult> addedItems, ImmutableArray<ItemSupplyResult> removedItems)
		{
			ItemsSnapshot = itemsSnapshot;
			AddedItems = addedItems;
			RemovedItems = removedItems;
		}

		/// <summary>
		/// The unused side is ImmutableArray.Empty rather than a default array, so readers can
		/// check Length or enumerate it without the exception a default ImmutableArray throws.
		/// </summary>
		public static ItemsViewPipelineFilteringStageItemsChange WithAddedItems(ImmutableArray<ItemSupplyResult> itemsSnapshot, ImmutableArray<ItemSupplyResult> addedItems)
		{
			return new ItemsViewPipelineFilteringStageItemsChange(itemsSnapshot, addedItems, ImmutableArray<ItemSupplyResult>.Empty);
		}

		public static ItemsViewPipelineFilteringStageItemsChange WithRemovedItems(ImmutableArray<ItemSupplyResult> itemsSnapshot, ImmutableArray<ItemSupplyResult> removedItems)
		{
			return new ItemsViewPipelineFilteringStageItemsChange(itemsSnapshot, ImmutableArray<ItemSupplyResult>.Empty, removedItems);
		}
		#endregion
	}

}
