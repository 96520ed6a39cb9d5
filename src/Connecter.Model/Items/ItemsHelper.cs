/*
 * Merges the previews and tags of a source item into a target item inside a workspace command.
 * MergePreviews moves every source preview whose encoded original path the target lacks. MergeTags
 * applies each source tag that the target entity lacks. Both return what they changed, or an empty
 * sequence when there is nothing to merge.
 */
using System.Collections.Generic;
using System.Linq;

using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public static class ItemsHelper
    {
        public static IEnumerable<PreviewEntity> MergePreviews(IWorkspaceCommandContext cmdCtx, ItemEntity sourceItemEntity, ItemEntity targetItemEntity)
        {
            var itemPreviewsDataProvider  = cmdCtx.GetDataProvider<IItemPreviewsDataProvider>();
            
            // 1. collect target item previews
            var targetItemPreviews = itemPreviewsDataProvider.FindImagePreviews(targetItemEntity.ID);
            
            // 1.1 early abort
            var targetPreviewOriginalPaths = targetItemPreviews.Select(p => p.OriginalFullPathEnc).ToHashSet();
            // Source previews are matched to target previews by OriginalFullPathEnc; a source
            // preview whose path the target already has stays on the source.
            var missingTargetPreviews      = itemPreviewsDataProvider.FindImagePreviews(sourceItemEntity.ID)
                                                                     .Where(p => !targetPreviewOriginalPaths.Contains(p.OriginalFullPathEnc))
                                                                     .ToArray();
            if (missingTargetPreviews.Length == 0)
                return Enumerable.Empty<PreviewEntity>();

            // 2. compute new previews
            var res = new List<PreviewEntity>();

            // New previews are numbered after the highest existing index. With target indexes 0, 1
            // and 4, two moved previews get 5 and 6; with no target previews, numbering starts at
            // 0.
            var maxTargetPreviewIndex = targetItemPreviews.Any() ? targetItemPreviews.Max(p => p.Index)
                                                                 : -1;

            // 3. clone and attach missing client previews
            foreach (var previewToAdd in missingTargetPreviews)
            {
                // Each preview is cloned and appended to the target, then the source original is
                // deleted, so the preview is moved rather than copied.
                var clonedPreview = itemPreviewsDataProvider.ClonePreview(previewToAdd);
                targetItemEntity.AddPreview(clonedPreview, CustomPreviewInsertPosition.Last);

                clonedPreview.Index = ++maxTargetPreviewIndex;

                itemPreviewsDataProvider.Delete(previewToAdd);

                res.Add(clonedPreview);
            }
            
            return res;
        }

        /// <summary>
        /// For each source tag not already on the target entity, the business tag is applied to the
        /// target item within tx, and the entity model is updated to match.
        /// </summary>
        public static IEnumerable<TagItemsInWorkspaceResult> MergeTags(IWorkspaceCommandContext    cmdCtx, 
                                                                       ITransaction               tx,
                                                                       BaseItem                   sourceItem,
                                                                       BaseItem                   targetItem,
                                                                       ItemEntity                 sourceItemEntity,
                                                                       ItemEntity                 targetItemEntity)
        {
            // 1. collect source item tags
            var sourceItemTags = sourceItem.GetTags();
            if (!sourceItemTags.Any())
                return Enumerable.Empty<TagItemsInWorkspaceResult>();
            
            // 2. copy missing tags to target item 
            var res = new List<TagItemsInWorkspaceResult>();

            foreach (Tag tag in sourceItemTags)
            {
                // already tagged
                if (targetItemEntity.Tags.Any(t => t.ID == tag.ID))
                    continue;

                // tag
                var tagResult = tag.TagItem(tx, targetItem);
                // The entity side is updated, and a result recorded, only when the source entity
                // carries the same tag; otherwise the target is tagged through TagItem with no
                // result entry.
                var tagEntity = sourceItemEntity.Tags.FirstOrDefault(t => t.ID == tag.ID);
                if (tagEntity != null)
                {
                    // remove items
                    var tagsWithRemovedItems = new List<TagEntity>();

                    tagEntity.TaggedItems.Add(targetItemEntity);

                    // For every tag in the hierarchy that the tagging affected, the target entity
                    // is removed from the target's matching tag entity; only the tags it was
                    // actually removed from are reported.
                    foreach (var tagWithRemovedItem in tagResult.AffectedTagsInHierarchy)
                    {
                        var t = targetItemEntity.Tags.FirstOrDefault(tt => tt.ID == tagWithRemovedItem.Tag.ID);
                        if (t != null && t.TaggedItems.Remove(targetItemEntity))
                            tagsWithRemovedItems.Add(t);
                    }

                    res.Add(new TagItemsInWorkspaceResult(tagEntity, tagsWithRemovedItems, new[] { targetItemEntity }));
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Describes one tag application: the tag, the items it was given to and the tags that lost
    /// items. The properties are set only through the constructor.
    /// </summary>
    public class TagItemsInWorkspaceResult
    {
        public static TagItemsInWorkspaceResult Empty(TagEntity tag) { return new TagItemsInWorkspaceResult(tag, Enumerable.Empty<TagEntity>(), Enumerable.Empty<ItemEntity>()); }

        public TagEntity Tag { get; private set; }

        public IEnumerable<ItemEntity> TaggedItems { get; private set; }

        public IEnumerable<TagEntity> TagsWithRemovedItems { get; private set; }

        public TagItemsInWorkspaceResult(TagEntity tag, IEnumerable<TagEntity> tagsWithRemovedItems, IEnumerable<ItemEntity> taggedItems)
        {
            Tag                  = tag;
            TagsWithRemovedItems = tagsWithRemovedItems;
            TaggedItems          = taggedItems;
        }
    }
}
