/*
 * Keeps a single in-memory BaseItem per file path in the shared items cache and a single Tag per
 * ID. It builds them from database entities, file infos or bare paths, and is exported as one
 * shared MEF part for item creation, tag creation and path changes. Public entry points that touch
 * the cache or the tag map take mLock first, and helpers suffixed NonLocking expect the caller to
 * already hold it. Items created without a file-existence check are handed to a background task
 * that sets IsFileMissingInFS later. Custom image previews are tracked through weak references
 * under a separate lock on the preview list.
 */
namespace Connecter.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    using sybelio.Diagnostics;
    using sybelio.IO;

    /// <summary>
    /// Represents a service responsable of creating catalogued and non-catalogued item instances.
    /// </summary>
    [Export(typeof(IItemsFactory))]
    [Export(typeof(ITagFactory))]
    [Export(typeof(IItemPathChangeService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsFactory : IItemsFactory, ITagFactory, IItemPathChangeService
    {
        #region Fields

        /// <summary>
        /// Guards mTags and the lookup-then-add sequences on the items cache, so two threads cannot
        /// create separate instances for the same path or tag ID.
        /// </summary>
        private readonly object mLock = new object();
        /// <summary>
        /// Maps a tag ID to its single Tag instance, including nested sub-tags; entries are only
        /// ever added in this class.
        /// </summary>
        private readonly Dictionary<long, Tag> mTags;
        /// <summary>
        /// Holds previews weakly so they can be collected once nothing else references them; it has
        /// its own lock (the list itself) rather than mLock.
        /// </summary>
        private readonly List<WeakReference> mPreviews;

        private readonly IItemsCache mItemsCache;
        private readonly IFileSystem mFileSystem;
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IItemAttributesContainer mItemAttributesContainer;

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItemFactory mBaseItemFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// The BaseItemFactory shares the injected file system, so items it builds check existence
        /// against the same source used in the path-change refresh and the background checks.
        /// </summary>
        [ImportingConstructor]
        public ItemsFactory(IItemsCache itemsCache, IFileSystem fileSystem, IItemTypeSystem typeSystem, IItemAttributesContainer itemAttributesContainer, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            this.mItemsCache = itemsCache;
            this.mFileSystem = fileSystem;
            this.mTypeSystem = typeSystem;
            this.mItemAttributesContainer = itemAttributesContainer;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mBaseItemFactory = new BaseItemFactory(fileSystem);
            this.mTags = new Dictionary<long, Tag>();
            this.mPreviews = new List<WeakReference>();
        }

        #endregion

        #region Methods

        #region ITagFactory

        /// <summary>
        /// The whole batch is resolved under one lock, and ToArray forces the lazy Select to run
        /// before the lock is released. Items newly created while building the tags are collected,
        /// and their file checks start only after every tag exists.
        /// </summary>
        public IEnumerable<TagCreationResult> CreateTags(IEnumerable<TagEntity> entities, bool performFSChecks)
        {
            lock (this.mLock)
            {
                var newItems = new List<BaseItem>();

                var result = entities.Select(e => this.GetOrCreateTagNonLocking(e, newItems)).ToArray();

                if (performFSChecks)
                {
                    this.CheckIsMissingInFSAsync(newItems);
                }

                return result;
            }
        }

        /// <summary>
        /// Links the item to each of the entity's tags, creating any tag not yet known. When checks
        /// are off, newItems stays null, so the tag helpers skip collecting new items.
        /// </summary>
        private void LoadTagsForItemNonLocking(BaseItem bitem, ItemEntity entity, bool performFSChecksOnItems)
        {
            List<BaseItem> newItems = null;

            if (performFSChecksOnItems)
            {
                newItems = new List<BaseItem>();
            }

            foreach (var tag in entity.Tags)
            {
                var creationResult = this.GetOrCreateTagNonLocking(tag, newItems);
                creationResult.Tag.LoadItem(bitem);
            }

            if (performFSChecksOnItems)
            {
                this.CheckIsMissingInFSAsync(newItems);
            }
        }

        /// <summary>
        /// Skips non-catalogued items, a null entity (as when GetItemForCore found the item already
        /// catalogued) and entities with no tags.
        /// </summary>
        private void LoadTagsForItemNonLockingWithChecks(BaseItem bitem, ItemEntity entity, bool performFSChecksOnItems)
        {
            if (!bitem.IsCatalogued || entity == null || !entity.Tags.Any())
            {
                return;
            }

            this.LoadTagsForItemNonLocking(bitem, entity, performFSChecksOnItems);
        }

        /// <summary>
        /// On a miss the whole subtree is built, and each tag yielded by DescendantsAndSelf is
        /// registered unless its ID is already mapped. For example, if entity 5 has child 7 and 7
        /// is already cached, the child lookup reuses 7 and only 5 is added. The bool in the result
        /// tells the caller whether the tag already existed.
        /// </summary>
        private TagCreationResult GetOrCreateTagNonLocking(TagEntity entity, List<BaseItem> newItems = null)
        {
            Tag tag = null;
            var wasAlreadyCreated = true;

            if (!this.mTags.TryGetValue(entity.ID, out tag))
            {
                wasAlreadyCreated = false;
                tag = this.CreateTagNonLocking(entity, newItems);

                foreach (var subTag in tag.DescendantsAndSelf())
                {
                    if (!this.mTags.ContainsKey(subTag.ID))
                    {
                        this.mTags.Add(subTag.ID, (Tag)subTag);
                    }
                }
            }

            return new TagCreationResult(tag, wasAlreadyCreated);
        }

        /// <summary>
        /// Items are resolved before children, and both lists are built in full before the
        /// immutable Tag is constructed.
        /// </summary>
        private Tag CreateTagNonLocking(TagEntity targetEntity, List<BaseItem> newItems = null)
        {
            var items = this.GetTagItemsNonLocking(targetEntity, newItems);
            var children = this.GetTagChildrenNonLocking(targetEntity, newItems);
            return new Tag(targetEntity.ID, targetEntity.Guid.ToGuid(), targetEntity.Name, targetEntity.OrderingPriority, items, children);
        }

        /// <summary>
        /// Reuses the cached item for each tagged path. A cached item whose ID differs from the
        /// entity's gets the entity's catalogued data reloaded. A missing item is created without
        /// an existence check, added to newItems for a later background check, and put in the
        /// cache.
        /// </summary>
        private ImmutableList<BaseItem> GetTagItemsNonLocking(TagEntity entity, List<BaseItem> newItems = null)
        {
            if (!entity.TaggedItems.Any())
            {
                return ImmutableList<BaseItem>.Empty;
            }

            return entity.TaggedItems.Select(
                   i =>
                       {
                            BaseItem bi = null;

                            if (!this.mItemsCache.TryGetItem(i.GetFilePath(), out bi))
                            {
                                bi = this.mBaseItemFactory.CreateBaseItemWithoutIsMissingInFSCheck(i);

                                if (newItems != null)
                                {
                                    newItems.Add(bi);
                                }

                                this.mItemsCache.TryAddItem(bi);
                            }
                            else if (bi.ID != i.ID)
                            {
                                bi.LoadCataloguedData(i.ID, i.GetGuid(), i.Description, i.Rating);
                            }

                            return bi;
                        }).ToImmutableList();
        }

        /// <summary>
        /// Cached child tags are reused as they are. Uncached children are built recursively but
        /// are not added to mTags here; GetOrCreateTagNonLocking registers them afterwards through
        /// DescendantsAndSelf.
        /// </summary>
        private ImmutableList<Tag> GetTagChildrenNonLocking(TagEntity entity, List<BaseItem> newItems = null)
        {
            return entity.Children.Select(
                   e =>
                       {
                            Tag tag = null;

                            if (!this.mTags.TryGetValue(e.ID, out tag))
                            {
                                tag = this.CreateTagNonLocking(e, newItems);
                            }

                            return tag;
                        }).ToImmutableList();
        }

        #endregion

        #region IItemPathChangeService

        /// <summary>
        /// Both sets are snapshotted before anything moves, so the conflict lookup reflects the
        /// destination as it was before this call. Each item under the old directory,
        /// subdirectories included, either gets its path rewritten or, if the rewritten path
        /// already has an item, is merged into that item.
        /// </summary>
        public void ChangeDirectoryPath(ITransaction transaction, DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            lock (this.mLock)
            {
                var affectedItems = this.mItemsCache.Items.Where(i => i.FilePath.IsContainedInDirectory(oldDirectoryPath, true)).ToList();
                var existingDestinationItems = this.mItemsCache.Items.Where(i => i.FilePath.IsContainedInDirectory(newDirectoryPath, true)).ToDictionary(i => i.FilePath);

                // In this method we should skip TagLinks management
                try
                {
                    foreach (var item in affectedItems)
                    {
                        var newItemPath = item.FilePath.ReplaceDirectory(oldDirectoryPath, newDirectoryPath);

                        BaseItem conflictingItem = null;

                        if (!existingDestinationItems.TryGetValue(newItemPath, out conflictingItem))
                        {
                            // No item exists at the destination path, so the existing instance
                            // keeps its identity and only its path changes.
                            item.ChangeFilePath(transaction, newItemPath);
                        }
                        else
                        {
                            // Transfer catalogued data from source to target
                            if (item.IsCatalogued && !conflictingItem.IsCatalogued)
                            {
                                // Catalogued data moves only when the destination item is not
                                // catalogued; if both are catalogued, the destination keeps its
                                // own data.
                                conflictingItem.TransferCataloguedDataFrom(transaction, item);

                                // We need to disconnect the source item from DB if we already tansferded the data
                                item.Uncatalogue(transaction);
                            }

                            // In this case the item at destination does not represent a cataloguedItem
                            // The source item we want to change path could be a catalogued item or a non catalogued one:
                            //   1) If the source item is catalogued we transferred to it the data from the destination item,
                            //      so we can safely remove attributes from the non catalogued source item. If the destination 
                            //      item was a catalogued item we can safely remove those attributes because we live only in
                            //      memory now.
                            //   2) If source item is not in DB we can safely delete attributes from it.
                            // Finally we transfre attributes from source item to target item.
                            conflictingItem.TransferAttributesFrom(transaction, item);
                            // Clears the source's attributes after the transfer, so the attributes
                            // live only on the destination item.
                            item.ClearAttributes(transaction);
                        }
                    }
                }
                finally
                {
                    // Runs even if a move throws partway, so every item in both snapshots gets its
                    // missing flag recomputed against the file system.
                    foreach (var item in affectedItems)
                    {
                        item.IsFileMissingInFS = !this.mFileSystem.FileExists(item.FilePath);
                    }

                    foreach (var item in existingDestinationItems.Values)
                    {
                        item.IsFileMissingInFS = !this.mFileSystem.FileExists(item.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// The item at the target path wins. If there is none, or the path is unchanged, the source
        /// item is simply repointed. Otherwise catalogued data and the given attributes move to the
        /// existing target, and only when that target is not catalogued.
        /// </summary>
        public ChangeItemPathResult ChangeItemPath(ITransaction tx, BaseItem item, FilePath newPath, IEnumerable<ItemAttribute> attributes)
        {
            BaseItem moveTarget = null;

            lock (this.mLock)
            {
                // When the paths are equal, TryGetItem is never called and moveTarget stays null,
                // so the result below is the item itself.
                if (item.FilePath == newPath || !this.mItemsCache.TryGetItem(newPath, out moveTarget))
                {
                    item.ChangeFilePath(tx, newPath);
                }
                else
                {
                    if (!moveTarget.IsCatalogued)
                    {
                        // Transfer catalogued data from source to target
                        if (item.IsCatalogued)
                        {
                            moveTarget.TransferCataloguedDataFrom(tx, item);
                            item.Uncatalogue(tx);
                        }

                        // The supplied attributes are removed from the source and applied to the
                        // target. This happens even when the source was not catalogued.
                        attributes.RemoveFrom(item);
                        attributes.UpdateItem(moveTarget);
                    }
                }
            }

            // Returns the destination item whenever one was found in the cache, even if it was
            // already catalogued and nothing was transferred.
            return new ChangeItemPathResult(moveTarget ?? item);
        }

        #endregion

        #region Previews

        /// <summary>
        /// Returns null when no live preview has the given Guid. Dead weak references are skipped
        /// by the IsAlive test.
        /// </summary>
        public CustomImagePreview GetCachedPreviewWithGuid(Guid guid)
        {
            var result = default(CustomImagePreview);

            List<WeakReference> previews;
            lock (previews = this.mPreviews)
            {
                var target = this.mPreviews.FirstOrDefault(wr => wr.IsAlive && ((CustomImagePreview)wr.Target).Guid == guid);

                if (target != null)
                {
                    result = (CustomImagePreview)target.Target;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an array snapshot, so callers can enumerate it after the lock is released
        /// without seeing later additions.
        /// </summary>
        public IEnumerable<CustomImagePreview> GetCachedPreviews(FilePath filePath)
        {
            var result = default(IEnumerable<CustomImagePreview>);

            List<WeakReference> previews;
            lock (previews = this.mPreviews)
            {
                result = this.mPreviews.Where(wr => wr.IsAlive).Select(wr => wr.Target).Cast<CustomImagePreview>().Where(p => filePath == p.FilePath).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Matches previews by the directory that contains their file; includeSubrepositories is
        /// passed straight through to IsContainedInDirectory.
        /// </summary>
        public IEnumerable<CustomImagePreview> GetCachedPreviewsFromDirectory(DirectoryPath directoryPath, bool includeSubrepositories)
        {
            var result = default(IEnumerable<CustomImagePreview>);

            List<WeakReference> previews;
            lock (previews = this.mPreviews)
            {
                result = this.mPreviews.Where(wr => wr.IsAlive).Select(wr => wr.Target).Cast<CustomImagePreview>().Where(p => p.FilePath.IsContainedInDirectory(directoryPath, includeSubrepositories)).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Registers the new preview weakly, so lookups by Guid or path can find it for as long as
        /// something else keeps it alive.
        /// </summary>
        public CustomImagePreview CreatePreview(PreviewEntity entity)
        {
            var prv = entity.ToPreview();

            lock (this.mPreviews)
            {
                this.mPreviews.Add(new WeakReference(prv));
            }

            return prv;
        }

        /// <summary>
        /// This is called from inside mLock by the preview-loading path, so the lock order there is
        /// mLock first, then the preview list.
        /// </summary>
        public ImmutableArray<CustomImagePreview> CreatePreviews(IEnumerable<PreviewEntity> previewEntities)
        {
            var prv = previewEntities.ToPreviews();

            lock (this.mPreviews)
            {
                this.mPreviews.AddRange(prv.Select(p => new WeakReference(p)));
            }

            return prv;
        }

        #endregion

        #region IItemsFactory

        /// <summary>
        /// Both overloads share GetItemForCore. The first delegate builds from a database entity
        /// when one exists, and the second builds a non-catalogued item from the path alone.
        /// </summary>
        public BaseItem GetItemFor(FilePath filePath)
        {
            return this.GetItemForCore(
                filePath.FullPath,
                dbitem => this.mBaseItemFactory.CreateBaseItemFromItem(dbitem),
                () => this.mBaseItemFactory.CreateBaseItemFor(filePath));
        }

        /// <summary>
        /// Same as the path overload, but it reuses the already known file info instead of just the
        /// full path.
        /// </summary>
        public BaseItem GetItemFor(IFileInfo fileInfo)
        {
            return this.GetItemForCore(
                fileInfo.FullName,
                dbitem => this.mBaseItemFactory.CreateBaseItemFromItem(dbitem, fileInfo),
                () => this.mBaseItemFactory.CreateBaseItemFromFileInfo(fileInfo));
        }

        /// <summary>
        /// A cached instance is catalogued in place within the transaction rather than replaced, so
        /// every holder of that path's item sees the new catalogue data.
        /// </summary>
        public BaseItem CreateItemFromEntity(ITransaction transaction, ItemEntity entity)
        {
            lock (this.mLock)
            {
                BaseItem bitem = null;

                if (!this.mItemsCache.TryGetItem(entity.GetFilePath(), out bitem))
                {
                    bitem = this.mBaseItemFactory.CreateBaseItemFromItem(entity);

                    this.mItemsCache.TryAddItem(bitem);
                }
                else
                {
                    bitem.Catalogue(transaction, entity.ID, entity.GetGuid(), entity.Description, entity.Rating);
                }

                return bitem;
            }
        }

        /// <summary>
        /// Picks the preview-loading or plain variant. When FS checks are requested, every returned
        /// item, whether new or cached, is checked in the background after the lock is released.
        /// </summary>
        public IEnumerable<BaseItem> CreateItemsFromEntities(ITransaction transaction, IEnumerable<ItemEntity> itemEntities, IEnumerable<ItemTagLink> itamTagLinks, bool loadAvailablePreviews, bool performFSChecks)
        {
            var result = loadAvailablePreviews ?
                this.CreateItemsWithPreviewsFromEntitiesCore(transaction, itemEntities, itamTagLinks) :
                this.CreateItemsFromEntitiesCore(transaction, itemEntities, itamTagLinks);

            if (performFSChecks)
            {
                this.CheckIsMissingInFSAsync(result);
            }

            return result;
        }

        /// <summary>
        /// Only newly created items are passed to the attribute container; cached items are
        /// returned unchanged, in input order.
        /// </summary>
        public IEnumerable<BaseItem> CreateNonCataloguedItemsFromFileInfos(IEnumerable<IFileInfo> fileInfos)
        {
            var result = new List<BaseItem>();

            lock (this.mLock)
            {
                var newItems = new List<BaseItem>();

                foreach (var fileInfo in fileInfos)
                {
                    BaseItem bitem = null;

                    if (!this.mItemsCache.TryGetItem(FilePath.Create(fileInfo.FullName), out bitem))
                    {
                        bitem = this.mBaseItemFactory.CreateBaseItemFromFileInfo(fileInfo);

                        this.mItemsCache.TryAddItem(bitem);

                        newItems.Add(bitem);
                    }

                    result.Add(bitem);
                }

                if (newItems.Any())
                {
                    this.mItemAttributesContainer.UpdateItems(newItems);
                }
            }

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// On a cache miss the lookup runs inside a workspace query, and the query's tuple result
        /// is unpacked here. Item3 is true only when the query found a catalogued item in the
        /// cache. Tags are loaded only when it was not found this way, and the subsequent check
        /// skips tags when the entity is null.
        /// </summary>
        private BaseItem GetItemForCore(string fileFullPath, Func<ItemEntity, BaseItem> postLoadItem, Func<BaseItem> createItem)
        {
            lock (this.mLock)
            {
                var bitem = default(BaseItem);
                var filePath = FilePath.Create(fileFullPath);

                if (!this.mItemsCache.TryGetItem(filePath, out bitem))
                {
                    var getItemResult = this.mWorkspaceServiceProvider.StartWorkspaceQuery(
                        queryContext => this.GetItemForCoreNonLocking(queryContext, filePath, postLoadItem, createItem));

                    var wasFound = getItemResult.Item3;
                    var entity = getItemResult.Item1;
                    bitem = getItemResult.Item2;

                    if (!wasFound)
                    {
                        this.LoadTagsForItemNonLockingWithChecks(bitem, entity, true);
                    }

                    this.mItemsCache.TryAddItem(bitem);
                }

                return bitem;
            }
        }

        /// <summary>
        /// The tuple holds the database entity (null if none), the resolved item, and whether a
        /// catalogued cached item was returned early. A cached non-catalogued item is upgraded with
        /// database data if a row exists. Otherwise a fresh item is built from the row or from the
        /// path, and stored attributes are applied before caching.
        /// </summary>
        private Tuple<ItemEntity, BaseItem, bool> GetItemForCoreNonLocking(IWorkspaceQueryContext queryContext, FilePath filePath, Func<ItemEntity, BaseItem> postLoadItem, Func<BaseItem> createBaseItem, Func<ItemEntity> createItem = null)
        {
            BaseItem bitem = null;

            if (this.mItemsCache.TryGetItem(filePath, out bitem) && bitem.IsCatalogued)
            {
                return Tuple.Create((ItemEntity)null, bitem, true);
            }

            var dbitem = queryContext.GetDataProvider<IReadOnlyItemsDataProvider>().FindByPath(filePath, ItemLoadOptions.None);

            // createItem lets a caller supply an entity when the database has none; GetItemForCore
            // does not pass it, so there it stays null.
            if (dbitem == null && createItem != null)
            {
                dbitem = createItem();
            }

            if (bitem != null)
            {
                if (dbitem != null)
                {
                    bitem.LoadCataloguedData(dbitem.ID, dbitem.GetGuid(), dbitem.Description, dbitem.Rating);
                }
            }
            else
            {
                if (dbitem == null)
                {
                    bitem = createBaseItem();
                }
                else
                {
                    bitem = postLoadItem(dbitem);
                }
            }

            if (bitem != null)
            {
                var attributes = queryContext.GetDataProvider<IReadOnlyItemAttributesDataProvider>().FindAttributes(bitem.FilePath);

                if (attributes.Any())
                {
                    attributes.UpdateItem(bitem);
                }

                this.mItemsCache.TryAddItem(bitem);
            }

            return Tuple.Create(dbitem, bitem, false);
        }

        /// <summary>
        /// For each entity, the cached item is catalogued in place or a new item is created and
        /// cached, then its tags are loaded with FS checks off. Tag links are applied once at the
        /// end, across the whole batch.
        /// </summary>
        private IEnumerable<BaseItem> CreateItemsFromEntitiesCore(ITransaction transaction, IEnumerable<ItemEntity> itemEntities, IEnumerable<ItemTagLink> itamTagLinks)
        {
            var result = new List<BaseItem>();

            lock (this.mLock)
            {
                foreach (var entity in itemEntities)
                {
                    BaseItem bitem = null;

                    if (this.mItemsCache.TryGetItem(entity.GetFilePath(), out bitem))
                    {
                        bitem.Catalogue(transaction, entity.ID, entity.GetGuid(), entity.Description, entity.Rating);
                    }
                    else
                    {
                        bitem = this.mBaseItemFactory.CreateBaseItemWithoutIsMissingInFSCheck(entity);

                        this.mItemsCache.TryAddItem(bitem);
                    }

                    if (entity.Tags.Any())
                    {
                        this.LoadTagsForItemNonLocking(bitem, entity, false);
                    }

                    result.Add(bitem);
                }

                if (itamTagLinks.Any())
                {
                    this.LinkItemsAndTags(result, itamTagLinks);
                }
            }

            return result;
        }

        /// <summary>
        /// Like the plain variant, but it also loads custom previews. The type resolver is created
        /// once, outside the lock.
        /// </summary>
        private IEnumerable<BaseItem> CreateItemsWithPreviewsFromEntitiesCore(ITransaction transaction, IEnumerable<ItemEntity> itemEntities, IEnumerable<ItemTagLink> itamTagLinks)
        {
            var result = new List<BaseItem>();

            var resolver = this.mTypeSystem.CreateTypeResolver();

            lock (this.mLock)
            {
                foreach (var entity in itemEntities)
                {
                    BaseItem bitem = null;

                    if (this.mItemsCache.TryGetItem(entity.GetFilePath(), out bitem))
                    {
                        bitem.Catalogue(transaction, entity.ID, entity.GetGuid(), entity.Description, entity.Rating);

                        // A cached item whose state carries the MissingCustomPreviewsFromCatalogue
                        // flag is left untouched. Otherwise it gets entity previews only if there
                        // are any and the resolver supports previews for the item, and an empty
                        // set in every other case.
                        if (!bitem.PreviewsState.HasFlag(ItemPreviewsState.MissingCustomPreviewsFromCatalogue))
                        {
                            if (entity.Previews.Any() && resolver.SupportsPreviews(bitem))
                            {
                                bitem.LoadCustomPreviews(this.CreatePreviews(entity.Previews));
                            }
                            else
                            {
                                bitem.LoadCustomPreviews(Enumerable.Empty<CustomImagePreview>());
                            }
                        }
                    }
                    else
                    {
                        bitem = this.mBaseItemFactory.CreateBaseItemWithoutIsMissingInFSCheck(entity);

                        this.mItemsCache.TryAddItem(bitem);

                        // New items get whatever previews the entity carries; the resolver is not
                        // consulted on this path.
                        if (entity.Previews.Any())
                        {
                            bitem.LoadCustomPreviews(this.CreatePreviews(entity.Previews));
                        }
                        else
                        {
                            bitem.LoadCustomPreviews(Enumerable.Empty<CustomImagePreview>());
                        }
                    }

                    if (entity.Tags.Any())
                    {
                        this.LoadTagsForItemNonLocking(bitem, entity, false);
                    }

                    result.Add(bitem);
                }

                if (itamTagLinks.Any())
                {
                    this.LinkItemsAndTags(result, itamTagLinks);
                }
            }

            return result;
        }

        /// <summary>
        /// Links are grouped by tag ID and items are indexed by item ID. ToDictionary throws if two
        /// items in the batch share an ID, so batch IDs must be distinct.
        /// </summary>
        private void LinkItemsAndTags(List<BaseItem> baseItems, IEnumerable<ItemTagLink> itamTagLinks)
        {
            var tagLinks = itamTagLinks.ToDictionaryOfList(l => l.TagID);
            var items = baseItems.ToDictionary(i => i.ID);

            // Visits every known tag, but only tags that have links in this batch are reloaded,
            // and each one gets only the items present in this batch.
            foreach (var kvp in this.mTags)
            {
                var tag = kvp.Value;

                List<ItemTagLink> links;

                if (tagLinks.TryGetValue(tag.ID, out links))
                {
                    // 200 is only an initial capacity; the list grows as needed.
                    var taggedItem = new List<BaseItem>(200);

                    foreach (var link in links)
                    {
                        BaseItem taggedBaseItem;

                        if (items.TryGetValue(link.ItemID, out taggedBaseItem))
                        {
                            taggedItem.Add(taggedBaseItem);
                        }
                    }

                    tag.LoadItems(taggedItem);
                }
            }
        }

        /// <summary>
        /// The checks run on the thread pool and the method returns at once, so the flags are
        /// updated some time after the caller continues. The sequence passed in is enumerated then,
        /// so it should not change afterwards.
        /// </summary>
        private void CheckIsMissingInFSAsync(IEnumerable<BaseItem> newItems)
        {
            Task.Run(() =>
            {
                foreach (var item in newItems)
                {
                    // An exception from one file check is swallowed, so the rest of the items
                    // still get checked.
                    try
                    {
                        item.IsFileMissingInFS = !this.mFileSystem.FileExists(item.FilePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
        #endregion

        #endregion
    }
}
