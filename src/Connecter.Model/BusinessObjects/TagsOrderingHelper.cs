/*
 * Moves one tag to just before or just after a reference tag among its siblings, then renumbers
 * the whole set by position as 1, 2, 3 and so on. Only tags whose priority actually changed are
 * updated through the transaction and returned in the TagsHierarchyChange.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
 
namespace Connecter.Model.BusinessObjects
{
	public class TagsOrderingHelper
	{
		public static TagsHierarchyChange ChangeTagPositionInCollection(ITransaction transaction, IEnumerable<Tag> tags, Tag tag, Tag referenceTag, bool moveBefore)
		{
			var tagsAsList = tags.OrderBy(t => t.OrderingPriority).ToList();
			// The tag is taken out before the reference index is found, so that index and the
			// insert point refer to the list without it. For example, with A, B, C, D, moving A
			// after C leaves B, C, D; C is at index 1, A is inserted at 2, and the result is B, C,
			// A, D.
			tagsAsList.Remove(tag);
			int referenceTagIndex = tagsAsList.IndexOf(referenceTag);
			if (referenceTagIndex == -1) {
				throw new System.ArgumentException("referenceTag is not part of tags");
			}

			var changedTags = new List<Tag>();

			int tagNewIndex = moveBefore ? referenceTagIndex : referenceTagIndex + 1;
			if (tagNewIndex >= tagsAsList.Count) {
				tagsAsList.Add(tag);
			} else {
				tagsAsList.Insert(tagNewIndex, tag);
			}

			// Update orders
			for (int index = 0; index < tagsAsList.Count; index++) {
				var t = tagsAsList[index];
				double newPriority = index + 1;
				if (newPriority != t.OrderingPriority) {
					t.ChangeOrderingPriority(transaction, index + 1);
					changedTags.Add(t);
				}
			}
			return new TagsHierarchyChange(changedTags);
		}
	}
}
