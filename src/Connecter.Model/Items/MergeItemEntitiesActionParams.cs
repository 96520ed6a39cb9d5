/*
 * Bundles a source ItemEntity, a target ItemEntity and a sequence of TagItemsResult values; the
 * constructor sets all three as given, and the private setters keep them read-only to other
 * classes.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
    public class MergeItemEntitiesActionParams 
    {
        public ItemEntity SourceItemEntity { get; private set; }
        public ItemEntity TargetItemEntity { get; private set; }
        public IEnumerable<TagItemsResult> TagItemResults { get; private set; }

        public MergeItemEntitiesActionParams(ItemEntity sourceItemEntity, ItemEntity targetItemEntity,
         IEnumerable<TagItemsResult> tagItemResults)
        {
            SourceItemEntity = sourceItemEntity;
            TargetItemEntity = targetItemEntity;
            TagItemResults = tagItemResults;
        }
    }
}
