/*
 * Copies the contents of a file-system source workspace into a destination workspace: root folders
 * (repositories) and their attributes, items, item attributes, and tags with their taggings and
 * tag attributes. Execute calls OnBeginExecution and then the subclass's OnExecute, which picks
 * which transfer steps run and in what order. Two dictionaries carry state between steps:
 * TransferItems fills the source-ID-to-item map that AddItemsToTags reads, so items must be
 * transferred before tags for any tagging to be copied. The destination tag map, filled while
 * copying tags, drives the tagging and tag-attribute steps. Writes are flushed with SaveChanges
 * every EntityBatchCount additions and again at the end of each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.Diagnostics;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    /// <summary>
    /// Base for a workspace transfer; one instance holds the maps and report text for one run, and
    /// nothing here ever clears them.
    /// </summary>
    internal abstract class TransferWorkspaceActionBase
    {
        /// <summary>
        /// Number of additions between SaveChanges calls; each transfer loop compares its own
        /// counter against it.
        /// </summary>
        protected readonly int EntityBatchCount;
        bool mIsExecuted = false;
        readonly IProgress<string> mProgress;
        protected readonly IFileSystemWorkspace mSourceWorkspace;
        /// <summary>
        /// Starts as null; in C# null plus a string yields that string, so the first append gives
        /// just the message and a newline.
        /// </summary>
        string mReportMessage;
        /// <summary>
        /// Keyed by source item ID. Dictionary.Add throws on a repeated key, so running
        /// TransferItems twice on one instance throws on the first item.
        /// </summary>
        protected readonly Dictionary<long, ItemEntity> mSourceItemIDDestinationItemMap = new Dictionary<long, ItemEntity>();
        /// <summary>
        /// Keyed by tag Guid; holds both the tags already in the destination and the clones created
        /// during transfer, which lets the tree copy merge into existing tags.
        /// </summary>
        protected readonly Dictionary<string, TagEntity> mAllDestinationTags = new Dictionary<string, TagEntity>();
        // Keep track of wether tags has actually beed transfered, so we can skip unneccesary tag-attribute transfer.
        bool mHasTransferedTags;

        protected TransferWorkspaceActionBase(IFileSystemWorkspace sourceWorkspace, IProgress<string> progress, int entityBatchCount)
        {
            this.mSourceWorkspace = sourceWorkspace;
            this.mProgress = progress;
            // A value of 0 becomes 500. Any other value is kept; a negative one is met by every
            // counter after a single addition, so each addition would be saved on its own.
            this.EntityBatchCount = entityBatchCount == 0 ? 500 : entityBatchCount;
        }

        public void Execute()
        {
            // The flag is set before the hooks run, so it stays set even if OnBeginExecution or
            // OnExecute throws.
            mIsExecuted = true;
            OnBeginExecution();
            OnExecute();
        }

        protected virtual void OnBeginExecution() { }

        protected abstract void OnExecute();

        /// <summary>
        /// Supplied by subclasses; it takes the same destination context and source provider pair
        /// as the other transfer steps.
        /// </summary>
        protected abstract void TransferItemPreviews(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider);

        protected void AppendLineToMessage(string message)
        {
            // The whole text gathered so far is reported on each call, not only the new line.
            mReportMessage += (message + "\n");
            mProgress.Report(mReportMessage);
        }

        protected void AppendLineToMessage(string format, params object[] args)
        {
            // string.Format throws a FormatException if the placeholders don't match the
            // arguments.
            AppendLineToMessage(string.Format(format, args));
        }

        protected virtual void TransferRepositories(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            var repositoriesToTransfer = GetSourceRepositoriesToTransfer(destinationWorkspaceCommandContext, sourceWorkspaceServiceProvider);

            // Returning here also skips TransferRepositoryAttributes, so repository attributes are
            // copied only when at least one new folder is.
            if (repositoriesToTransfer.Count == 0)
            {
                AppendLineToMessage("No folders to transfer");
                return;
            }

            TransferRepositories(destinationWorkspaceCommandContext, repositoriesToTransfer);
            TransferRepositoryAttributes(destinationWorkspaceCommandContext, sourceWorkspaceServiceProvider);
        }

        protected IReadOnlyList<RepositoryEntity> GetSourceRepositoriesToTransfer(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            IEnumerable<RepositoryEntity> sourceRepositories = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.RootRepositoriesProvider().GetAll());
            // Materialised once with ToArray so the Any check below does not requery the
            // destination for each source repository.
            var destinationRepositoryPaths = destinationWorkspaceCommandContext.RootRepositoriesProvider().GetAll().Select(r => r.GetDirectoryPath()).ToArray();
            
            var repositoriesToTransfer = new List<RepositoryEntity>();
            foreach (var sourceRepository in sourceRepositories)
            {
                var sourceRepositoryPath = sourceRepository.GetDirectoryPath();
                // Don't transfer repositories already exits in destination workspace.
                if (!destinationRepositoryPaths.Any(p => p == sourceRepositoryPath || p.IsParentOf(sourceRepositoryPath) || p.IsSubdirectoryOf(sourceRepositoryPath)))
                    repositoriesToTransfer.Add(sourceRepository);
            }
            return repositoriesToTransfer;
        }

        void TransferRepositories(IWorkspaceCommandContext destinationWorkspaceCommandContext, IReadOnlyList<RepositoryEntity> sourceRepositoriesToTransfer)
        {
            var destinationWorkspaceRootRepositoriesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<IRootRepositoriesDataProvider>();
            AppendLineToMessage("Transfering {0} folders", sourceRepositoriesToTransfer.Count());

            foreach (var sourceRepo in sourceRepositoriesToTransfer)
            {
                // Only the directory path is carried over; the new entity is built from that path
                // rather than cloned.
                var copyRepo = new RepositoryEntity(sourceRepo.GetDirectoryPath());
                destinationWorkspaceRootRepositoriesDataProvider.Add(copyRepo);
            }
            // One save for all folders, as this loop does no batching.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        void TransferRepositoryAttributes(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            // Every repository attribute in the source is copied, not only those of the folders
            // transferred above.
            var repositoryAttributes = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.GetDataProvider<IRepositoryAttributesDataProvider>().GetAll());
            var destinationWorkspaceRepositoryAttributesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<IRepositoryAttributesDataProvider>();
            int count = 0;
            foreach (var attribute in repositoryAttributes)
            {
                try
                {
                    var copiedAttribute = attribute.Clone();
                    destinationWorkspaceRepositoryAttributesDataProvider.Add(copiedAttribute);
                    // The counter grows only after a successful Add. If the batch SaveChanges
                    // throws, the counter is not reset, so the next successful add tries to save
                    // again.
                    count++;
                    if (count >= EntityBatchCount)
                    {
                        destinationWorkspaceCommandContext.SaveChanges();
                        count = 0;
                    }
                }
                catch (Exception e)
                {
                    // A failing attribute, or a failing batch save, is logged and the loop carries
                    // on with the next attribute.
                    sybelio.Diagnostics.Log.Error(e, "Error while exporting attribute {0}", attribute);
                }
            }
            // Flushes the remainder of the last, partly filled batch.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        protected virtual void TransferItems(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            var destinationItemsProvider = destinationWorkspaceCommandContext.ItemsProvider();
            var sourceItems = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.ItemsProvider().GetAll(ItemLoadOptions.None));
            int batch = 0;
            foreach (var sourceItem in sourceItems)
            {
                // The clone, not the source entity, goes into the destination and into the map
                // that AddItemsToTags later uses to find the item for each source ID.
                var destinationItem = sourceItem.Clone();
                //Map the source Item ID to destination so we can update the ID of the attributes from this item
                mSourceItemIDDestinationItemMap.Add(sourceItem.ID, destinationItem);
                destinationItemsProvider.Add(destinationItem);
                ++batch;
                if (batch >= this.EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    batch = 0;
                }
            }
            // The count enumerates sourceItems a second time, and the line is reported only after
            // all items have been added.
            AppendLineToMessage("Transfering {0} assets", sourceItems.Count());
            destinationWorkspaceCommandContext.SaveChanges();
        }

        protected virtual void TransferItemAttributes(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            var destinationItemAttributesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<IItemAttributesDataProvider>();
            var sourceItemAttributes = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.GetDataProvider<IReadOnlyItemAttributesDataProvider>().GetAll());
            int batchAdded = 0;
            foreach (var sourceItemAttribute in sourceItemAttributes)
            {
                // Each attribute is cloned as is, and batches are flushed every EntityBatchCount
                // additions with a final save below.
                var destinationAttribute = sourceItemAttribute.Clone();

                destinationItemAttributesDataProvider.Add(destinationAttribute);
                batchAdded++;
                if (batchAdded >= this.EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    batchAdded = 0;
                }
            }
            destinationWorkspaceCommandContext.SaveChanges();
        }

         /// <summary>
         /// Copy tags from source workspace to destination workspace-
         /// cope attributes for the corresponding tags.
         /// When copying a tag tree from source workspace to destination workspace,
         /// it's root level tag may match a tag already existing in the destination workspace.
         /// For exampling a root tag "Bakeries" may already exists. In such situation, we will merge the 
         /// children of the source branch to destination branch.
         /// </summary>
        protected virtual void TransferTags(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            IEnumerable<TagEntity> sourceTags = null;
            IEnumerable<TagAttribute> sourceTagAttributes = null;
            // Both collections are read inside a single query call and captured through the
            // closure, so they come from the same query context.
            sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext =>
            {
                sourceTags = queryContext.GetDataProvider<IReadOnlyTagsDataProvider>().GetAll();
                sourceTagAttributes = queryContext.GetDataProvider<IReadOnlyTagAttributesDataProvider>().GetAll();
            });
            Log.Info("Migration Tool: Transfering {0} tags", sourceTags.Count());
            Log.Info("Migration Tool: Transfering {0} tag attributes", sourceTagAttributes.Count());
            // Create all destination tags.
            CopyTags(destinationWorkspaceCommandContext, sourceTags);
            // Add destination items to respective destination tags.
            AddItemsToTags(destinationWorkspaceCommandContext, sourceTags);
            // When CopyTags added no new tag, tag attributes are not copied and the final save is
            // skipped. The taggings were already saved per tag by AddItemsToTags.
            if(!this.mHasTransferedTags)
                return;
            
            CopyTagAttributes(destinationWorkspaceCommandContext, sourceTagAttributes);
            destinationWorkspaceCommandContext.SaveChanges();
        }
        
         /// <summary>
         /// Add the OrderingPriority property values as TagAttribute
         /// </summary>
        protected virtual void AddTagOrderingPriorityAttributeFromEntities(IWorkspaceCommandContext destinationWorkspaceCommandContext,ITagAttributesDataProvider destinationTagAttributesDataProvider)
        {
            int batchAdded = 0;
            // Runs over every tag in the map, the pre-existing destination tags included, adding
            // one double attribute built from OrderingPriority with the fixed second argument 1.
            foreach (var destinationTag in this.mAllDestinationTags.Values)
            {
                var orderingttributeOnDestinationTag = TagAttribute.DoubleAttribute(destinationTag, 1, destinationTag.OrderingPriority);
                destinationTagAttributesDataProvider.Add(orderingttributeOnDestinationTag);
                batchAdded++;
                // There is no final save here; the remainder is flushed by the caller,
                // TransferTags, after CopyTagAttributes returns.
                if (batchAdded >= this.EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    batchAdded = 0;
                }
            }
        }

        private void CopyTags(IWorkspaceCommandContext destinationWorkspaceCommandContext, IEnumerable<TagEntity> sourceTags)
        {
            //Tag GUID - Action for merge or new tags
            var destinationTags = destinationWorkspaceCommandContext.GetDataProvider<ITagsDataProvider>().GetAll();
            foreach (var destinationTag in destinationTags)
            {
                // Seeds the map with the tags already in the destination so source tags with the
                // same Guid are merged into them. Add throws if a Guid is already in the map, for
                // example on a second run with the same instance.
                this.mAllDestinationTags.Add(destinationTag.Guid, destinationTag);
            }

            // Only roots are walked here; CreateTagTree reaches every descendant through Children.
            // The Where is lazy, so the Count below and the loop each enumerate it.
            var sourceTagRootNodes = sourceTags.Where(t => t.IsRoot);

            AppendLineToMessage("Transfering {0} tags", sourceTagRootNodes.Count());
            foreach (var sourceRootTag in sourceTagRootNodes)
            {
                CreateTreeFromRootTag(destinationWorkspaceCommandContext, sourceRootTag);
            }
        }
        
        private void AddItemsToTags(IWorkspaceCommandContext destinationWorkspaceCommandContext, IEnumerable<TagEntity> sourceTags)
        {
            // Taggings
            foreach (var sourceTag in sourceTags.Where(t => t.TaggedItems.Count > 0))
            {
                TagEntity destinationTag = null;
                // Source tags whose Guid has no destination tag in the map are skipped.
                if (mAllDestinationTags.TryGetValue(sourceTag.Guid, out destinationTag))
                {
                    int batchCount = 0;
                    foreach (var sourceTagItem in sourceTag.TaggedItems)
                    {
                        // Get the matching destination item.
                        ItemEntity destinationItem = null;
                        // Tagged items not in the map, for instance when TransferItems has not
                        // run, are skipped silently.
                        if (mSourceItemIDDestinationItemMap.TryGetValue(sourceTagItem.ID, out destinationItem))
                        {
                            // Keeps taggings unique by ID. The check scans the tag's current
                            // items, so its cost grows with the number of items already tagged.
                            if (!destinationTag.TaggedItems.Any(i => i.ID == destinationItem.ID))
                            {
                                destinationTag.TagItem(destinationItem);
                                batchCount++;
                                if (batchCount >= this.EntityBatchCount)
                                {
                                    destinationWorkspaceCommandContext.SaveChanges();
                                    batchCount = 0;
                                }
                            }
                        }
                    }
                    // Saves after each tag, even when nothing was added to it.
                    destinationWorkspaceCommandContext.SaveChanges();
                }
            }

        }

        void CopyTagAttributes(IWorkspaceCommandContext destinationWorkspaceCommandContext, IEnumerable<TagAttribute> sourceTagAttributes)
        {
            var destinationTagsAttributeDataProvider = destinationWorkspaceCommandContext.GetDataProvider<ITagAttributesDataProvider>();
            // Add Priority ordering attribute - seems to save time to put inside 
            AddTagOrderingPriorityAttributeFromEntities(destinationWorkspaceCommandContext, destinationTagsAttributeDataProvider);
            // When there are no source attributes, the grouping is skipped and only the ordering
            // attributes are left to save.
            if (sourceTagAttributes.Any())
            {
                // Groups source attributes into a list per TagGUID so each destination tag can
                // look up its attributes by its own Guid.
                var tagAttributesByTagGuid = sourceTagAttributes.ToDictionaryOfList(a => a.TagGUID);
                int batchCount = 0;
                foreach (var addedTag in this.mAllDestinationTags.Values)
                {
                    List<TagAttribute> oldTagAttributes = null;
                    if (tagAttributesByTagGuid.TryGetValue(addedTag.Guid, out oldTagAttributes))
                    {
                        // CloneFor rebinds each copy to the destination tag. Pre-existing
                        // destination tags whose Guid appears in the source receive the source
                        // attributes as well.
                        var tagAttributesToAdd = oldTagAttributes.Select(a => a.CloneFor(addedTag)).ToArray();
                        destinationTagsAttributeDataProvider.Add(tagAttributesToAdd);
                        // The counter grows by whole groups, so a batch can go past the limit:
                        // with a limit of 500 and two groups of 300, the save happens after 600.
                        batchCount += tagAttributesToAdd.Length;
                        if (batchCount >= this.EntityBatchCount)
                        {
                            destinationWorkspaceCommandContext.SaveChanges();
                            batchCount = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copy the root tag and the complete tree or tags.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destinationWorkspaceCommandContext.</param>
        /// <param name="sourceRootTag">The sourceRootTag.</param>
        void CreateTreeFromRootTag(IWorkspaceCommandContext destinationWorkspaceCommandContext, TagEntity sourceRootTag)
        {
            // A fresh counter per root tree, passed by ref so every level of the recursion adds to
            // the same count.
            int batchCount = 0;
            var destinationTagsDataProvider = destinationWorkspaceCommandContext.GetDataProvider<ITagsDataProvider>();
            //Tag GUID - Action for merge or new tags
            TagEntity destinationRootTag = null;
            // A root whose Guid already exists in the destination is reused so its children merge
            // into it; otherwise a clone is used.
            if (!mAllDestinationTags.TryGetValue(sourceRootTag.Guid, out destinationRootTag))
            {
                destinationRootTag = sourceRootTag.Clone();
            }
            CreateTagTree(destinationWorkspaceCommandContext, destinationTagsDataProvider, sourceRootTag, destinationRootTag, ref batchCount);
            //Add the Root tag to the new tree
            destinationWorkspaceCommandContext.SaveChanges();
        }

        void CreateTagTree(IWorkspaceCommandContext destinationWorkspaceCommandContext, ITagsDataProvider destinationTagsDataProvider, TagEntity sourceTagEntity, TagEntity destinationTagEntity, ref int batchCount)
        {
            // Only tags not already in the map are registered and added to the provider. Reaching
            // this branch is what sets the flag that later allows tag-attribute copying.
            if (!mAllDestinationTags.ContainsKey(destinationTagEntity.Guid))
            {
                mAllDestinationTags.Add(destinationTagEntity.Guid, destinationTagEntity);
                destinationTagsDataProvider.Add(destinationTagEntity);
                mHasTransferedTags = true;
                ++batchCount;
            }
            // Checked on every node, including merged ones, but it only saves once the shared
            // counter has reached the limit.
            if (batchCount >= this.EntityBatchCount)
            {
                destinationWorkspaceCommandContext.SaveChanges();
                batchCount = 0;
            }
            
            foreach (var sourceChild in sourceTagEntity.Children)
            {
                TagEntity destinationChildTag = null;
                // A child whose Guid already exists is reused and linked under this parent; new
                // children are cloned from the source.
                if (!mAllDestinationTags.TryGetValue(sourceChild.Guid, out destinationChildTag))
                {
                    destinationChildTag = sourceChild.Clone();
                }
                if(!destinationTagEntity.Children.Contains(destinationChildTag))//Avoid redundant children
                    destinationTagEntity.Children.Add(destinationChildTag);

                // Recursion follows the source tree, so its depth equals the depth of that tree.
                CreateTagTree(destinationWorkspaceCommandContext, destinationTagsDataProvider, sourceChild, destinationChildTag, ref batchCount);
            }
        }
    }
}
