/*
 * Loads the tag tree and runs tag changes for a workspace. Root tags are read in one database
 * query and put into the in-memory tree inside an exclusive, committed transaction. Lookups by key
 * check that tree first and query the database only for the keys still missing. Root loading and
 * lookups share one async lock, so a lookup waits while the tree is being filled. Each change is
 * checked for permission where the method asks for it, wrapped in an action object, and run by a
 * shared execution manager. Rename, colour, icon and show-files updates also take one of four
 * semaphore slots and then a per-tag lock, in that order.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Model.Tags
{
    public abstract class TagsManagerBase : ITagsManager
    {
        /// <summary>
        /// Caps only the rename, colour, icon and show-files updates; add, add-child, delete and
        /// move never take a slot.
        /// </summary>
        private const int MaxConcurrentActionsCount = 4;

        /// <summary>
        /// Held for the whole of root loading and for each key lookup, including its database
        /// query, so the two never interleave.
        /// </summary>
        private readonly AsyncLock mTagsLoadLock;
        protected readonly ITagsTree mTagsTree;
        protected readonly ITagFactory mTagFactory;
        protected readonly IConcurrencyManager mConcurrencyManager;
        protected readonly IPermissionsManager mPermissionsManager;
        protected readonly ITransactionManager mTransactionManager;
        protected readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Each manager instance has its own execution manager, and every change method below sends
        /// its action through it.
        /// </summary>
        private readonly TagsActionExecutionManager mActionExecutionManager;
        private readonly SemaphoreSlim mConcurrentTagActionsSemaphore;

        public string DefaultIconID => "DefaultTagIconGeometry";

        public Color DefaultTagColor => TagsSettings.DefaultTagColor;

        protected TagsManagerBase(ITagsTree tagsTree, ITagFactory tagFactory, IConcurrencyManager concurrencyManager, IPermissionsManager permissionsManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mTagsTree = tagsTree;
            mTagFactory = tagFactory;
            mConcurrencyManager = concurrencyManager;
            mPermissionsManager = permissionsManager;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mTagsLoadLock = new AsyncLock();
            mConcurrentTagActionsSemaphore = new SemaphoreSlim(MaxConcurrentActionsCount);

            mActionExecutionManager = new TagsActionExecutionManager();
        }

        public async Task LoadRootTagsAsync()
        {
            // Runs inside the transaction supplied by the transaction manager, and the same
            // transaction is passed to the tree when the roots are loaded.
            Func<ITransaction, Task> action = async tx =>
            {
                using (await mTagsLoadLock.AcquireLockAsync())
                {
                    // Stays empty when the database has no tags, so LoadRootTags is still called,
                    // just with an empty sequence.
                    IEnumerable<ITag> rootTags = Enumerable.Empty<ITag>();
                    await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                    {                        
                        // Every tag is read, but only the root entities go to the factory; the
                        // subclass hook then reaches their subtrees through the Tag objects the
                        // factory builds.
                        var tags = queryContext.TagsProvider().GetAll(ItemIncludeOptions.IncludeItems);                        
                        if (tags.Any())
                        {
                            var rootTagEntities = tags.Where(t => t.IsRoot).ToArray();
                            rootTags = mTagFactory.CreateTags(rootTagEntities, performFSChecks: false).Select(r => r.Tag).ToArray();                            
                            // Called inside the query so the hook can read more data through the
                            // same query context.
                            OnTagsLoadedFromDatabase(queryContext, rootTags);
                        }   
                    }).ConfigureAwait(false);
                    mTagsTree.LoadRootTags(tx, rootTags);
                }
            };

            try
            {
                // Committed, so the loaded tree stays once the transaction ends.
                await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, action).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The failure is published on the message bus and then rethrown, so callers still
                // see the exception.
                MessageBus.PublishEvent(new RootTagsLoadingFailed(ex));
                throw;
            }
        }

        public ITag CreateDummyTag(string name, double orderingPriority)
        {
            // Uses ID 0 and a new GUID; the tag is neither added to the tree nor stored.
            return new Tag(0, GuidGenerator.NewGuid(), name, orderingPriority);
        }
  
        public async Task<ITag> GetTagByGuidAsync(Guid guid)
        {
            var tags = await GetTagsByGuidsAsync(new[] { guid }).ConfigureAwait(false);
            // Returns null when the GUID is found neither in the tree nor in the database.
            return tags.FirstOrDefault();
        }

        public Task<IEnumerable<ITag>> GetTagsByGuidsAsync(IEnumerable<Guid> tagGuids)
        {
            // The key extractor maps found tags back to their GUIDs, so the core method can work
            // out which keys are still missing.
            return GetTagsByKeyCoreAsync(
                tagGuids,
                tags => tags.Select(t => t.Guid), 
                ids => mTagsTree.TryGetTagsByGuids(ids), 
                (provider, ids) => provider.FindByGuids(ids));
        }

        public async Task<ITag> AddTagAsync(Guid guid, string name, ITag parentTag)
        {
            // The permission check runs before the action is built, so nothing is created or run
            // if it fails.
            mPermissionsManager.VerifyPermissions(TagPermissions.AddTag);

            var action = new AddNewTagAction(mTagsTree, mTagFactory, mTransactionManager, mWorkspaceServiceProvider,
                OnNewTagAdded, new AddNewTagActionParams(guid, name, (Tag)parentTag));
            return await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
        }

        public async Task AddChildTagAsync(ITag parent, ITag child)
        {
            mPermissionsManager.VerifyPermissions(TagPermissions.AddChildTag);

            var action = new AddChildTagAction(
                mTagsTree, mTransactionManager, mWorkspaceServiceProvider,
                OnTagsOrderingPrioritiesChanged, new AddChildTagActionParams((Tag)parent, (Tag)child));
            await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
        }

        public async Task DeleteTagAsync(ITag tag)
        {
            mPermissionsManager.VerifyPermissions(TagPermissions.DeleteTag);

            var action = new DeleteTagAction(mTagsTree, mTransactionManager, mWorkspaceServiceProvider, new DeleteTagActionParams((Tag)tag));
            await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
        }

        public async Task MoveTagAsync(ITag tagToMove, ITag referenceTag, bool moveBefore)
        {
            // A move within one level needs no permission; a move to another level puts the tag
            // under a new parent, so it needs the add-child permission.
            bool fromSameLevel = tagToMove.IsFromSameLevelAs(referenceTag);
            if (!fromSameLevel)
            {
                mPermissionsManager.VerifyPermissions(TagPermissions.AddChildTag);
            }
            
            var action = new MoveTagAction(
                mTagsTree, mTransactionManager, mWorkspaceServiceProvider,
                OnTagsOrderingPrioritiesChanged, new MoveTagActionParams((Tag)tagToMove, (Tag)referenceTag, moveBefore));
            await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
        }

        public async Task RenameTagAsync(ITag tag, string newName)
        {
            mPermissionsManager.VerifyPermissions(TagPermissions.RenamTag);

            // The semaphore slot is taken first and the per-tag lock second, so a call waiting for
            // a busy tag still holds one of the four slots.
            using (await mConcurrentTagActionsSemaphore.AcquireSlotAsync().ConfigureAwait(false))
            using (await mConcurrencyManager.AcquireLockForTagAsync(tag).ConfigureAwait(false))
            {
                var action = new RenameTagAction(mTransactionManager, mWorkspaceServiceProvider, new RenameTagActionParams((Tag)tag, newName));
                await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
            }
        }

        public async Task UpdateTagColorAsync(ITag tag, TagColor color, bool removeColorsFromChildren)
        {
            mPermissionsManager.VerifyPermissions(TagPermissions.UpdateTagColor);

            using (await mConcurrentTagActionsSemaphore.AcquireSlotAsync().ConfigureAwait(false))
            using (await mConcurrencyManager.AcquireLockForTagAsync(tag).ConfigureAwait(false))
            {
                var action = new UpdateTagColorAction(mTransactionManager, mWorkspaceServiceProvider, new UpdateTagColorActionParams((Tag)tag, color, removeColorsFromChildren));
                await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
            }
        }

        public async Task UpdateTagIconAsync(ITag tag, TagIcon tagIcon, bool removeIconsFromChildren)
        {
            mPermissionsManager.VerifyPermissions(TagPermissions.UpdateTagIcon);

            using (await mConcurrentTagActionsSemaphore.AcquireSlotAsync().ConfigureAwait(false))
            using (await mConcurrencyManager.AcquireLockForTagAsync(tag).ConfigureAwait(false))
            {
                var action = new UpdateTagIconAction(mTransactionManager, mWorkspaceServiceProvider, new UpdateTagIconActionParams((Tag)tag, tagIcon, removeIconsFromChildren));
                await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Takes the same slot and per-tag lock as the colour and icon updates, in the same order.
        /// </summary>
        public async Task UpdateShowFilesInSubtagsAsync(ITag tag, ShowFilesInSubtagsData value)
        {
            using (await mConcurrentTagActionsSemaphore.AcquireSlotAsync().ConfigureAwait(false))
            using (await mConcurrencyManager.AcquireLockForTagAsync(tag).ConfigureAwait(false))
            {
                var action = new UpdateShowFilesInSubtagsAction(mTransactionManager, mWorkspaceServiceProvider, new UpdateShowFilesInSubtagsActionParams((Tag)tag, value));
                await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Empty by default; AddNewTagAction receives it as a callback together with the
        /// transaction.
        /// </summary>
        protected virtual void OnNewTagAdded(ITransaction transaction, Tag tag)
        {
        }

        /// <summary>
        /// Empty by default; add-child and move actions receive it as a callback with the command
        /// context and the tags whose priorities changed.
        /// </summary>
        protected virtual void OnTagsOrderingPrioritiesChanged(IWorkspaceCommandContext commnadContext, IEnumerable<ITag> tags)
        {
        }

        /// <summary>
        /// Reads every tag attribute once and applies it to the given tags and all their
        /// descendants.
        /// </summary>
        protected virtual void OnTagsLoadedFromDatabase(IWorkspaceQueryContext queryContext, IEnumerable<ITag> tags)
        {
            // Groups attributes by tag ID; a tag without attributes gets an empty group, so
            // UpdateTag is still called for it.
            var attrsByTagId = queryContext.TagAttributesProvider().GetAll().ToLookup(a => a.TagID);
            // DescendantsAndSelf walks whole subtrees, so passing only root tags still updates
            // every child.
            foreach (Tag tag in tags.DescendantsAndSelf())
            {
                var attrs = attrsByTagId[tag.ID];
                attrs.UpdateTag(tag);
            }
        }

        /// <summary>
        /// Builds its result in two steps: tags found in the tree for the given keys, then the
        /// missing keys loaded from the database through the factory. The delegates supply how to
        /// read a key from a tag, how to read the tree and how to query the database.
        /// </summary>
        private async Task<IEnumerable<ITag>> GetTagsByKeyCoreAsync<T>(IEnumerable<T> keys,
            Func<IEnumerable<Tag>, IEnumerable<T>> keyExtractor,
            Func<IEnumerable<T>, IEnumerable<ITag>> getFromCache,
            Func<IReadOnlyTagsDataProvider, IEnumerable<T>, IEnumerable<TagEntity>> getFromDb)
        {
            // The lock is held until the database query finishes, so root loading cannot change
            // the tree during a lookup.
            using (await mTagsLoadLock.AcquireLockAsync())
            {
                var tags = new List<Tag>();
                var tagsFromCache = getFromCache(keys);
                if (tagsFromCache.Any())
                {
                    tags.AddRange(tagsFromCache.Cast<Tag>());
                }

                // When every key is found in the tree, no query runs; for example, keys {a, b, c}
                // with a and b in the tree gives 2 ≠ 3, so the database is queried.
                if (tags.Count == keys.Count())
                {
                    return tags;
                }

                T[] tagIDsToLoadFromDB = keys.Except(keyExtractor(tags)).ToArray();
                Func<IWorkspaceQueryContext, IEnumerable<ITag>> query = queryContext =>
                {
                    // Missing keys are the given keys minus those of the tags found so far; in the
                    // example this leaves {c}.
                    tagIDsToLoadFromDB = keys.Except(keyExtractor(tags)).ToArray();
                    var loadedTags  = getFromDb(queryContext.TagsProvider(), tagIDsToLoadFromDB);
                    if (loadedTags.Any())
                    {
                        var creationResults = mTagFactory.CreateTags(loadedTags, performFSChecks: false);
                        var tagsLoadedFromDb = new List<Tag>();
                        foreach (var creationResult in creationResults)
                        {
                            // Results the factory marks as cached are already set up, so only new
                            // tags go to OnTagsLoadedFromDatabase, but every result is added to
                            // the returned list.
                            if (!creationResult.WasCached)
                            {
                                tagsLoadedFromDb.Add(creationResult.Tag);
                            }

                            tags.Add(creationResult.Tag);
                        }

                        OnTagsLoadedFromDatabase(queryContext, tagsLoadedFromDb);
                    }

                    // Holds the tags from the tree and from the database together; keys found in
                    // neither place are simply left out.
                    return tags;
                };

                // Query errors are logged through the OnError continuation on the default
                // scheduler.
                return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(query)
                    .OnError(ex => sybelio.Diagnostics.Log.Error(ex, "Error while trying to get tags from db"), TaskScheduler.Default);
            }
        }
    }
}
