/*
 * Merges a source item into a target item within a workspace command context. The rating and
 * description are copied only when the target has none. Source previews whose original path the
 * target lacks are cloned onto the end of the target's previews. Tag results are then applied, and
 * an items-merged event recording both items is added to the context. Execute runs these steps in
 * a fixed order and returns the previews it added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// An internal helper class that implements the actions necessary for merging
    /// item entities.
    /// </summary>
    public class MergeItemEntitiesAction
    {
        #region Fields

        private readonly IWorkspaceCommandContext mCmdCtx;
        private readonly MergeItemEntitiesActionParams mParams;

        #endregion

        #region Init

        public MergeItemEntitiesAction(IWorkspaceCommandContext cmdCtx, MergeItemEntitiesActionParams prms)
        {
            mCmdCtx = cmdCtx;
            mParams = prms;
        }

        #endregion

        #region Execute

        public MergeItemEntitiesResult Execute()
        {
            MergeRating();
            MergeDescription();
            IEnumerable<PreviewEntity> addedPreviews = MergePreviews();
            ProcessTagItemResults();
            AddItemsMergedWorkspaceEvent();
            return new MergeItemEntitiesResult(addedPreviews );
        }

        #endregion


        #region MergeRating

        private void MergeRating()
        {
            // The source rating is copied even when it is also None.
            if(TargetItemEntity.Rating == ItemRating.None)
            {
                TargetItemEntity.ChangeRating(SourceItemEntity.Rating);
            }
        }

        #endregion

        #region MergeDescription

        private void MergeDescription()
        {
            // An empty or null target description is replaced, even by an empty source
            // description.
            if(TargetItemEntity.Description.IsNullOrEmpty())
            {
                TargetItemEntity.ChangeDescription(SourceItemEntity.Description);
            }
        }

        #endregion

        #region MergePreviews

        private IEnumerable<PreviewEntity> MergePreviews()
        {
            // Previews are matched by their encoded original path. If two source previews share a
            // path the target lacks, both are cloned.
            HashSet<string> targetPreviewOriginalPaths = TargetItemEntity.Previews.Select(p => p.OriginalFullPathEnc).ToHashSet();
            var previewsToClone = SourceItemEntity.Previews.Where(p => !(targetPreviewOriginalPaths.Contains(p.OriginalFullPathEnc))).ToArray();
            // Returning early avoids fetching the preview data provider when there is nothing to
            // clone.
            if(previewsToClone.Length == 0)
            {
                return Enumerable.Empty<PreviewEntity>();
            }
            List<PreviewEntity> addedPreviews = new List<PreviewEntity>();
            IItemPreviewsDataProvider itemPreviewLogic =  mCmdCtx.GetDataProvider<IItemPreviewsDataProvider>();
            foreach(var p in previewsToClone)
            {
                var clonedPreview = itemPreviewLogic.ClonePreview(p);                
                // Appending at the end keeps the target's existing previews in their order.
                TargetItemEntity.AddPreview(clonedPreview, CustomPreviewInsertPosition.Last);
                addedPreviews.Add(clonedPreview);
            }
            return addedPreviews;
        }

        #endregion


        #region ProcessTagItemResults

        private void ProcessTagItemResults()
        {
            foreach(TagItemsResult tir in TagItemResults)
            {
                ProcessTagResult(tir);
            }
        }

        private void ProcessTagResult(TagItemsResult tagItemResult)
        {
            var itemTag = tagItemResult.Tag;
            // The result's tag is looked up by ID among the source item's tags. If the source does
            // not carry that tag, the result is skipped.
            var targetTag = SourceItemEntity.Tags.FirstOrDefault(t => t.ID == itemTag.ID);
            if (targetTag != null)
            {
                ProcessTagResult(tagItemResult, targetTag);
            }
        }

        private void ProcessTagResult(TagItemsResult tagItemResult, TagEntity tagEntity)
        {
            // The target is first tagged with the source's tag. It is then untagged from every tag
            // in AffectedTagsInHierarchy that it carries, matched by ID. Affected tags it lacks
            // are ignored.
            tagEntity.TagItem(TargetItemEntity);
            foreach (TagItemsChange tagChange in tagItemResult.AffectedTagsInHierarchy)
            {
                ITag tagWithRemovedItem = tagChange.Tag;
                var correspondingTagInMergedItem = TargetItemEntity.Tags.FirstOrDefault(t => t.ID == tagWithRemovedItem.ID);
                if(correspondingTagInMergedItem != null)
                {
                    correspondingTagInMergedItem.UntagItem(TargetItemEntity);
                }
            }
        }



        #endregion



        #region Helper

        private ItemEntity SourceItemEntity
        {
            get { return mParams.SourceItemEntity; }
        }

        private ItemEntity TargetItemEntity
        {
            get { return mParams.TargetItemEntity; }
        }

        private IEnumerable<TagItemsResult> TagItemResults
        {
            get { return mParams.TagItemResults; }
        }

        private void AddItemsMergedWorkspaceEvent()
        {
            // The event is built after the merge steps, so the target's description here is the
            // merged one.
            var sourceItemData = new ItemsMergedWorkspaceEventItemInfo(SourceItemEntity.ID, SourceItemEntity.Guid, SourceItemEntity.FullPath, SourceItemEntity.Description);
            var targetItemData = new ItemsMergedWorkspaceEventItemInfo(TargetItemEntity.ID, TargetItemEntity.Guid, TargetItemEntity.FullPath, TargetItemEntity.Description);
            mCmdCtx.AddEvent(new ItemsMergedWorkspaceEvent(sourceItemData, targetItemData));
        }
        #endregion

    }
}
