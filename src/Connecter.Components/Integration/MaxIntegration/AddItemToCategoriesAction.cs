/*
 * Tags an item with a set of categories, optionally after removing all its existing tags.
 * ExecuteAsync drives it: it untags first if asked, then resolves the category IDs to tags and
 * walks each tag tree from its root. On each branch it keeps the requested tags whose requested
 * parent is dropped, then tags the item with each one in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.MaxIntegration
{
	class AddItemToCategoriesAction
	{
		private readonly ITagsManager mTagsManager;
		private readonly IItemsManager mItemsManager;

		private readonly AddItemToCategoriesActionParams mParams;

		public AddItemToCategoriesAction(ITagsManager tagsManager, IItemsManager itemsManager, AddItemToCategoriesActionParams prms)
		{
			mTagsManager = tagsManager;
			mItemsManager = itemsManager;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			if (mParams.RemoveFromCategories)
			{
				await mItemsManager.UntagItemFromAllTagsAsync(mParams.Item).ConfigureAwait(false);
			}
			// Skips the tag lookup entirely when no categories are given, so a remove-only request
			// just untags the item.
			if (mParams.Categories.Any())
			{
				await TagItemAsync().ConfigureAwait(false);
			}
		}

		private async Task TagItemAsync()
		{
			// The set removes duplicate IDs and gives GetCategoriesFromBranch constant-time
			// membership checks.
			var guids = new HashSet<Guid>(mParams.Categories.Select(c => c.ID.ToGuid()));
			var allCategories = await mTagsManager.GetTagsByGuidsAsync(guids).ConfigureAwait(false);
			var categoriesToTagItemWith = GetCategoriesToAddItem(allCategories, guids);
			await TagItemWithTagsAsync(categoriesToTagItemWith).ConfigureAwait(false);
		}

		private IEnumerable<ITag> GetCategoriesToAddItem(IEnumerable<ITag> allCategories, HashSet<Guid> guids)
		{
			var result = new HashSet<ITag>();
			// Several requested tags can share one tree, so roots are deduplicated and each tree
			// is walked only once.
			var treeRoots = new HashSet<ITag>(allCategories.Select(t => t.TreeRoot));

			foreach (var root in treeRoots)
			{
				var categories = new List<ITag>();
				GetCategoriesFromBranch(root, guids, categories);
				result.AddRange(categories);
			}

			return result;
		}

		/// <summary>
		/// Walks parents before children, so a requested parent is already in the list when a
		/// requested child is found. For example, if A and A/B are requested, only A/B remains. If
		/// A and A/B/C are requested but B is not, both A and A/B/C remain, because only the direct
		/// parent is removed.
		/// </summary>
		private void GetCategoriesFromBranch(ITag tag, HashSet<Guid> guids, List<ITag> categories)
		{
			if (guids.Contains(tag.Guid))
			{
				if (tag.Parent != null)
				{
					categories.Remove(tag.Parent);
				}
				categories.Add(tag);
			}

			foreach (var child in tag.Children)
			{
				GetCategoriesFromBranch(child, guids, categories);
			}
		}

		private async Task TagItemWithTagsAsync(IEnumerable<ITag> tags)
		{
			foreach (var tag in tags)
			{
				// Tags are applied one call per tag, in sequence, and the returned result is not
				// inspected.
				var tagItemResult = await mItemsManager.TagItemsAsync(new[] { mParams.Item }, tag).ConfigureAwait(false);
			}
		}
	}
}
