/*
 * Applies a set of tags to one item, optionally removing all of its existing tags first. Tags are
 * looked up by GUID and passed through the tagging policy's conflict resolution, then applied one
 * at a time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Model.Integration
{
    internal class TagItemAction
    {
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly TagItemActionParams mParams;

        public TagItemAction(ITagsManager tagsManager, IItemsManager itemsManager, TagItemActionParams prms)
        {
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Clearing runs before tagging, so the newly added tags are never removed by it.
            if (mParams.ClearPreviousTags)
            {
                await mItemsManager.UntagItemFromAllTagsAsync(mParams.Item).ConfigureAwait(false);
            }

            // With an empty GUID array no lookup is made; together with ClearPreviousTags this
            // leaves the item untagged.
            if (mParams.TagGuids.Any())
            {
                var tagsToTag = await mTagsManager.GetTagsByGuidsAsync(mParams.TagGuids).ConfigureAwait(false);

                var resolvedTags = ItemsTaggingPolicy.ResolveConflictingTags(tagsToTag);

                foreach (var tag in resolvedTags)
                {
                    // One awaited call per tag, in the order the policy returns them.
                    await mItemsManager.TagItemsAsync(new[] { mParams.Item }, tag).ConfigureAwait(false);
                }
            }
        }
    }
}
