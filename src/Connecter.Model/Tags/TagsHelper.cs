/*
 * Copies a TagsHierarchyChange onto the persisted TagEntity tree: it copies changed ordering
 * priorities and untags the items the change reports as removed.
 */
using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.Model.Tags
{
    internal static class TagsHelper
    {
        /// <summary>
        /// Process a tags hierarchy change and updates the state of the corresponding TagEntity hierarchy in the 
        /// database.
        /// </summary>
        public static void ProcessChange(TagsHierarchyChange change, TagEntity tagEntity)
        {
            // Indexing the whole tree from its root lets a change anywhere in the hierarchy be
            // found with one lookup, not only changes below tagEntity; ToDictionary throws if two
            // entities share an ID.
            var treeEntities = tagEntity.GetTreeRoot().DescendantsAndSelf().ToDictionary(e => e.ID);

            if (change.TagsWithModifiedOrderingPriority.Any()) {
                foreach (var tag in change.TagsWithModifiedOrderingPriority) {
                    TagEntity foundTag = null;
                    // Changed tags with no matching entity in this tree are skipped.
                    if (treeEntities.TryGetValue(tag.ID, out foundTag)) {
                        foundTag.OrderingPriority = tag.OrderingPriority;
                    }
                }
            }
            if (change.TagsWithRemovedItems.Any()) {
                foreach (var itemsChange in change.TagsWithRemovedItems) {
                    var tag = itemsChange.Tag;
                    TagEntity tagEntityToChange = null;
                    if (treeEntities.TryGetValue(tag.ID, out tagEntityToChange)) {
                        // Items are matched to tagged entities by ID, and items the entity does
                        // not carry are ignored; ToArray builds the list before UntagItems changes
                        // TaggedItems.
                        var itemsToUntag = tagEntityToChange.TaggedItems
                            .Where(ie => itemsChange.Items.Any(i => i.ID == ie.ID))
                            .ToArray();
                        tagEntityToChange.UntagItems(itemsToUntag);
                    }
                }
            }
        }
    }
}
