/*
 * Merges a source item entity into a target entity. Both entities and the tag-item results are
 * wrapped in a MergeItemEntitiesAction bound to the command context, and the method returns
 * whatever that action's Execute yields.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
    public static class ItemEntityMerger
    {
        public static MergeItemEntitiesResult MergeItemEntities(IWorkspaceCommandContext cmdCtx, ItemEntity sourceItemEntity, ItemEntity targetItemEntity, IEnumerable<TagItemsResult> tagItemResults)
        {
            MergeItemEntitiesAction action = new MergeItemEntitiesAction(cmdCtx, new MergeItemEntitiesActionParams(sourceItemEntity, targetItemEntity, tagItemResults));
            return action.Execute();
        }
    }
}
