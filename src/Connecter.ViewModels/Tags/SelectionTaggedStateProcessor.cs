/*
 * Works out, for each tag tree node, whether all, some or none of the selected items carry that
 * node's tag. It counts the tags over the whole selection once into a dictionary. It then compares
 * each node's count with the selection size and pushes the resulting state into the node. With an
 * empty selection, every node is set to None and no map is built.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Tags
{
	internal static class SelectionTaggedStateProcessor
	{
		public static void Process(IEnumerable<TagTreeNodeViewModel> treeNodeVms, IReadOnlyList<ItemSupplyResult> selectedItems)
		{
			// Checking for an empty selection first keeps the All test from passing when both
			// counts are zero.
			if (selectedItems.Any())
			{
				Dictionary<ITag, int> tagSelectedItemsCountMap = GetTagSelectedItemsCountMap(selectedItems);

				foreach (TagTreeNodeViewModel nodevm in treeNodeVms)
				{
					UpdateTaggedStateForNode(nodevm, selectedItems.Count, tagSelectedItemsCountMap);
				}
			}
			else
			{
				foreach (TagTreeNodeViewModel nodevm in treeNodeVms)
				{
					nodevm.SetTaggedStateInternal(SelectionTaggedState.None);
				}
			}
		}

		/// <summary>
		/// Each occurrence of a tag in an item's tag list adds one to that tag's count. For
		/// example, if tag A is on two of three selected items, A maps to 2.
		/// </summary>
		private static Dictionary<ITag, int> GetTagSelectedItemsCountMap(IReadOnlyList<ItemSupplyResult> selectedItems)
		{
			var tagSelectedItemsCountMap = new Dictionary<ITag, int>();

			foreach (var supplyResult in selectedItems)
			{
				foreach (var tag in supplyResult.Result.GetTags())
				{
					if (tagSelectedItemsCountMap.ContainsKey(tag))
					{
						tagSelectedItemsCountMap[tag] = tagSelectedItemsCountMap[tag] + 1;
					}
					else
					{
						tagSelectedItemsCountMap[tag] = 1;
					}
				}
			}

			return tagSelectedItemsCountMap;
		}

		private static void UpdateTaggedStateForNode(TagTreeNodeViewModel nodevm, int selectedItemsCount, Dictionary<ITag, int> tagSelectedItemsCountMap)
		{
			int count = 0;

			// The lookup is keyed by the node's wrapped tag, so a match depends on that tag
			// comparing equal to the ones returned by GetTags. Tags that no node wraps are simply
			// ignored.
			if (tagSelectedItemsCountMap.TryGetValue(nodevm.WrappedObject, out count))
			{
				// With three selected items, a count of 3 gives All, while a count of 1 or 2 gives
				// Some.
				if (count == selectedItemsCount)
				{
					nodevm.SetTaggedStateInternal(SelectionTaggedState.All);
				}
				else
				{
					nodevm.SetTaggedStateInternal(SelectionTaggedState.Some);
				}
			}
			else
			{
				nodevm.SetTaggedStateInternal(SelectionTaggedState.None);
			}
		}
	}
}
