/*
 * Tags a set of items with one tag, skipping items the tag already holds. ExecuteCoreAsync filters
 * the items and lets the in-memory Tag decide, through TagItems, which items it gains and which
 * other tags lose them. TagItemsInWorkspaceAsync then applies the same change in the workspace
 * store within one SaveChanges command: it loads the needed tag entities, gets or creates item
 * entities, tags them, and untags them from the tags that lost items. Items that had no stored
 * entity are catalogued afterwards in the transaction, using the values of their newly created
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class TagItemsAction : ItemsActionBase<TagItemsResult>
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Target tag; NotAlreadyTagged also reads its TaggedItems to filter the input.
        /// </summary>
        public readonly Tag mTag;
        public readonly IEnumerable<BaseItem> mItems;

        public override string Permissions => ItemPermissions.AddItemsToTag;

        public TagItemsAction(
            ITransactionManager transactionManager,
            IPermissionsManager permissionsManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            TagItemsActionParams prms)
            : base(transactionManager, permissionsManager, prms.Items)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTag = prms.Tag;
            mItems = prms.Items;
        }

        protected override async Task<TagItemsResult> ExecuteCoreAsync(ITransaction tx)
        {
            // Filtering comes first so already-tagged items reach neither TagItems nor the
            // workspace; with three items of which one is already tagged, only two go on.
            var unTaggedItems = mItems.Where(NotAlreadyTagged).ToArray();

            // When every item is already tagged, or none were given, no workspace command starts
            // and an empty result for the tag is returned.
            if (unTaggedItems.IsEmpty())
            {
                return TagItemsResult.EmptyFor(mTag);
            }

            // The model update runs before the workspace step, because its TaggedItems and
            // TagsWithRemovedItems decide what is written to the store.
            var tagItemsResult = mTag.TagItems(tx, unTaggedItems);

            await TagItemsInWorkspaceAsync(tx, tagItemsResult.TaggedItems, tagItemsResult.TagsWithRemovedItems)
                .ConfigureAwait(false);

            return new TagItemsResult(mTag, tagItemsResult.TaggedItems, tagItemsResult.TagsWithRemovedItems);
        }

        private async Task TagItemsInWorkspaceAsync(ITransaction tx, IEnumerable<BaseItem> items, IEnumerable<TagItemsChange> tagsWithUntaggedItems)
        {
            // Filled inside the command callback and read after the await, so the loop below
            // relies on the callback having run.
            List<Tuple<BaseItem, ItemEntity>> newItemEntities = null;

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                // The target tag's ID is appended to the IDs of tags that lost items, so one
                // FindByIDs call loads every tag entity needed here.
                long[] tagIds = tagsWithUntaggedItems.Select(t => t.Tag.ID).Concat(new[] {mTag.ID}).ToArray();
                var tagEntities = cmdCtx.GetDataProvider<ITagsDataProvider>().FindByIDs(tagIds, TagQueryOptions.None);
                var tagEntity = tagEntities.FirstOrDefault(e => e.ID == mTag.ID);

                if (tagEntity == null)
                {
                    // Thrown before any item entity is created or added to the provider.
                    throw new InvalidOperationException("Cannot find tag");
                }

                List<ItemEntity> itemEntities;
                // The entity list holds the newly created entities first, then the ones loaded for
                // already catalogued items.
                GetOrCreateItemEntities(cmdCtx, items, out itemEntities, out newItemEntities);

                tagEntity.TagItems(itemEntities);

                // Leaves out the target tag entity unless it is also listed among the tags that
                // lost items.
                var tagEntitiesToUntagFrom = tagEntities.Where(e => tagsWithUntaggedItems.Any(t => t.Tag.ID == e.ID)).ToArray();

                UntagItemsFromTagEntities(tagEntitiesToUntagFrom, tagsWithUntaggedItems.Select(t => t.Tag).Cast<Tag>().ToArray(), itemEntities );

            }).ConfigureAwait(false);

            foreach (var newItemEntity in newItemEntities)
            {
                var item = newItemEntity.Item1;
                var catalogueEntity = newItemEntity.Item2;

                item.Catalogue(tx, catalogueEntity.ID, catalogueEntity.Guid.ToGuid(), catalogueEntity.Description, catalogueEntity.Rating);
            }
        }

        /// <summary>
        /// Indexes the loaded tag entities by ID, then for each tag that lost items looks up its
        /// entity through OnValue and calls UntagItems with every given item entity.
        /// </summary>
        private void UntagItemsFromTagEntities(
            IEnumerable<TagEntity> tagEntitiesToUntagFrom,
            IEnumerable<Tag> tagsWithUntaggedItems,
            IEnumerable<ItemEntity> itemEntitiesToUntag)
        {
            if (tagsWithUntaggedItems.IsEmpty())
            {
                return;
            }

            var tagEntitiesIndex = tagEntitiesToUntagFrom.ToDictionary(t => t.ID);

            foreach (var tag in tagsWithUntaggedItems)
            {
                tagEntitiesIndex.OnValue(tag.ID, tagEntity =>
                {
                    tagEntity.UntagItems(itemEntitiesToUntag);
                });
            }
        }

        /// <summary>
        /// Catalogued items only add their ID to one batched FindItemsByIDs call. Uncatalogued
        /// items get a new ItemEntity built from file path, description and rating; it is added to
        /// the provider and paired with its item so that item can be catalogued later.
        /// </summary>
        private void GetOrCreateItemEntities(
            IWorkspaceCommandContext cmdCtx,
            IEnumerable<BaseItem> items,
            out List<ItemEntity> itemEntities,
            out List<Tuple<BaseItem, ItemEntity>> newEntities)
        {
            var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();

            itemEntities = new List<ItemEntity>();
            newEntities = new List<Tuple<BaseItem, ItemEntity>>();

            var existing = new List<long>();

            foreach (var item in items)
            {
                if (item.IsCatalogued)
                {
                    existing.Add(item.ID);
                }
                else
                {
                    var itemEntity = new ItemEntity(item.FilePath, item.Description, item.ItemRating);
                    itemsDataProvider.Add(itemEntity);
                    newEntities.Add(Tuple.Create(item, itemEntity));
                    itemEntities.Add(itemEntity);
                }
            }

            // Skips the store lookup when no item is catalogued yet.
            if (existing.Any())
            {
                var existingEntities = itemsDataProvider.FindItemsByIDs(existing, ItemLoadOptions.None);
                itemEntities.AddRange(existingEntities);
            }
        }

        private bool NotAlreadyTagged(BaseItem i)
        {
            return !mTag.TaggedItems.Contains(i);
        }
    }
}
