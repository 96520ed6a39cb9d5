using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
	public static class ItemsTaggingPolicy
	{
        /// <summary>
        /// Determines whether the specified collection of tags contains
        /// any tags that have parent/child (or ancestor/descendant) relationship.
        /// </summary>
        /// <param name="tags">Collection of tags to check.</param>
        /// <returns>
        /// <see langword="true" /> if collection contains conflicting tags.
        /// </returns>
		public static bool HasConflictingTags(IEnumerable<ITag> tags)
		{
			// Resolution never adds tags, so a count below the input count means some tag was
			// dropped as an ancestor.
			var resultTags = ResolveConflictingTags(tags);
			// The input is enumerated again here, so a lazy sequence is evaluated twice.
			return resultTags.Count() != tags.Count();
		}

        /// <summary>
        /// Gets the tags that do not have parent/child (or ancestor/descendant) relationship.
        /// I.e. from a list of tags {man, animal, female} it would return {man, female}.
        /// because man and female are descendants of animal.
        /// </summary>
        /// <param name="tags">Collection of tags to resolve the conflicts in.</param>
        /// <returns>
        /// Returns the collection of tags that do not have parent/child (or ancestor/descendant) relationship.
        /// </returns>
		public static IEnumerable<ITag> ResolveConflictingTags(IEnumerable<ITag> tags)
		{
			return SelectBottomMostTagsFromHierarchies(tags);
		}

        /// <summary>
        /// Determines whether the specified collection of tags contains
        /// any tags that have parent/child (or ancestor/descendant) relationship.
        /// </summary>
        /// <param name="tags">Collection of tags to check.</param>
        /// <returns>
        /// <see langword="true" /> if collection contains conflicting tags.
        /// </returns>
        public static Task<bool> HasConflictingTagsAsync(IEnumerable<ITag> tags)
		{
			// Runs on the thread pool so a large hierarchy walk does not block the UI thread.
			return Task.Run(() => HasConflictingTags(tags));
		}

        /// <summary>
        /// Gets the tags that do not have parent/child (or ancestor/descendant) relationship.
        /// I.e. from a list of tags {man, animal, female} it would return {man, female}.
        /// because man and female are descendants of animal.
        /// </summary>
        /// <param name="tags">Collection of tags to resolve the conflicts in.</param>
        /// <returns>
        /// Returns the collection of tags that do not have parent/child (or ancestor/descendant) relationship.
        /// </returns>
        public static Task<IEnumerable<ITag>> ResolveConflictingTagsAsync(IEnumerable<ITag> tags)
		{
			return Task.Run(() => ResolveConflictingTags(tags));
		}

		/// <summary>
		/// Walks each distinct root's whole tree once and keeps only selected tags with no selected
		/// descendant.
		/// </summary>
		private static IEnumerable<ITag> SelectBottomMostTagsFromHierarchies(IEnumerable<ITag> tags)
		{
			var uniqueTags = new HashSet<ITag>();
			var guids = tags.Select(t => t.Guid).ToHashSet();
			// Roots are deduplicated, so tags sharing a tree trigger one walk only.
			var treeRoots = tags.Select(t => t.TreeRoot).ToHashSet();
			foreach (var root in treeRoots)
			{
				var rootsTags = new List<ITag>();
				SelectBottomMostTagsFromHierarchy(root, guids, rootsTags);
				// The HashSet merges results, so a tag appears once even if reached twice.
				uniqueTags.AddRange(rootsTags);
			}

			return uniqueTags;
		}
		
		/// <summary>
		/// Preorder walk: a selected tag removes its ancestors from the list, so a deeper
		/// selected tag replaces the shallower one before it.
		/// </summary>
		private static void SelectBottomMostTagsFromHierarchy(ITag tag, HashSet<Guid> guids, List<ITag> tags)
		{
			if (guids.Contains(tag.Guid))
			{
				if (tag.Parent != null)
				{
					// Every ancestor up to the root is removed, selected or not.
					for (var ancestor = tag.Parent; ancestor != null; ancestor = ancestor.Parent)
					{
						tags.Remove(ancestor);
					}
				}

				tags.Add(tag);
			}

			foreach (var child in tag.Children)
			{
				SelectBottomMostTagsFromHierarchy(child, guids, tags);
			}
		}
	}
}
