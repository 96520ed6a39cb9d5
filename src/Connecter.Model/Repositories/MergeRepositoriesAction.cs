/*
 * Merges one repository folder into another folder of the workspace, then reports success or the
 * reason for failure. ExecuteAsync opens an exclusive transaction and runs the validation checks;
 * if all of them pass, a workspace command resolves the target repository and runs
 * MergeRepositories. That method moves repository attributes, item data and preview paths, merges
 * the repository tree and deletes the source repository. Work that needs the saved command results
 * is collected in fields during the command: transferred attributes and items whose previews must
 * be rebuilt. UpdateItemsAndRepositoriesAfterMerge applies it once the command has finished.
 * mItemsToUpdate only grows and nothing clears it, so each instance is meant for one ExecuteAsync
 * call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

using sybelio.IO;


namespace Connecter.Model.Repositories
{
    internal class MergeRepositoriesAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsFactory mItemsFactory;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly Repository mSourceRepository;
        private readonly DirectoryPath mTargetRepositoryPath;
        /// <summary>
        /// Set only by PerformValidationAsync when a check fails, and passed to the failed result;
        /// it stays null on a successful run.
        /// </summary>
        private string mErrorMessage;
        /// <summary>
        /// Assigned inside the workspace command, so MergeTarget returns null until ExecuteAsync
        /// has passed validation and started that command.
        /// </summary>
        private Repository mMergeTarget;
        /// <summary>
        /// Starts empty and is filled by MergeItems; the contents are applied to live items after
        /// the command has saved its changes.
        /// </summary>
        private IEnumerable<ItemAttribute> mTransferedItemAttributes;
        private IEnumerable<RepositoryAttribute> mTransferedRepositoryAttributes;
        /// <summary>
        /// Each entry pairs a target item with the preview entities it received during the merge.
        /// The custom previews are created from these pairs after the command completes.
        /// </summary>
        private readonly List<Tuple<BaseItem, IEnumerable<PreviewEntity>>> mItemsToUpdate;

        public Repository MergeTarget
        {
            get { return this.mMergeTarget; }
        }


        public MergeRepositoriesAction(IFileSystem fileSystem,
                                       IItemsFactory itemsFactory,
                                       IRepositoriesTree repositoriesTree,
                                       IRepositoryFactory repositoryFactory,
                                       ITransactionManager transactionManager,
                                       IWorkspaceServiceProvider workspaceServiceProvider,
                                       MergeRepositoriesActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mItemsFactory = itemsFactory;
            this.mRepositoriesTree = repositoriesTree;
            this.mRepositoryFactory = repositoryFactory;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;

            this.mSourceRepository = prms.SourceRepository;
            this.mTargetRepositoryPath = prms.TargetRepositoryPath;

            this.mTransferedItemAttributes = Enumerable.Empty<ItemAttribute>();
            this.mTransferedRepositoryAttributes = Enumerable.Empty<RepositoryAttribute>();
            this.mItemsToUpdate = new List<Tuple<BaseItem, IEnumerable<PreviewEntity>>>();
        }

        /// <summary>
        /// Validation runs inside the same exclusive transaction as the merge, so the checked state
        /// cannot change between the checks and the merge.
        /// </summary>
        public Task<MergeRepositoriesResult> ExecuteAsync()
        {
            // The whole operation, validation included, runs as one exclusive transaction.
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                var validationState = await this.PerformValidationAsync().ConfigureAwait(false);
                MergeRepositoriesResult mergeResult = null;

                if (validationState == MergeRepositoriestStatus.Successful)
                {
                    Action<IWorkspaceCommandContext> cmdAction = cmdCtx =>
                    {
                        // This must run first, because every later merge step reads
                        // mMergeTarget.DirectoryPath.
                        this.GetMergeTargetRepository();
                        this.MergeRepositories(cmdCtx, tx);
                    };

                    await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdAction).
                                                          ConfigureAwait(false);

                    // Runs after the SaveChanges command has finished but still inside the
                    // transaction, so items are rebuilt from the saved entity data.
                    this.UpdateItemsAndRepositoriesAfterMerge(tx);
                    mergeResult = MergeRepositoriesResult.Successful(this.mSourceRepository, this.mTargetRepositoryPath);
                }
                else
                {
                    // A failed validation leaves the workspace unchanged and returns the status
                    // together with the message from the first failing check.
                    mergeResult = MergeRepositoriesResult.Failed(this.mSourceRepository, this.mTargetRepositoryPath, this.mErrorMessage, validationState);
                }

                return mergeResult;
            });
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure; the cheap path checks run
        /// before the workspace queries.
        /// </summary>
        private async Task<MergeRepositoriestStatus> PerformValidationAsync()
        {
            if (!this.VerifyTargetRepositoryAndSourceRepositoryAreNotFromTheSameTree())
            {
                this.mErrorMessage = "Target repository cannot be from the same tree";
                return MergeRepositoriestStatus.SourceAndTargetAreFromTheSameTree;
            }

            if (!this.VerifyTargetRepositoryExistsInFS())
            {
                this.mErrorMessage = ErrorMessages.TargetRepositoryIsMissingInFS(this.mTargetRepositoryPath);
                return MergeRepositoriestStatus.TargetRepositoryPathIsMissingInFS;
            }

            var sourceRepositoryContainedInWorkspace = await this.VerifyTargetRepositoryIsContainedInWorkspaceAsync().ConfigureAwait(false);

            if (!sourceRepositoryContainedInWorkspace)
            {
                this.mErrorMessage = ErrorMessages.TargetRepositoryIsNotContained(this.mTargetRepositoryPath);
                return MergeRepositoriestStatus.TargetRepositoryIsNotContained;
            }

            var repositoryHasVersionedItems = await this.DoesSourceRepositoryHaveVersionedItemsAsync().ConfigureAwait(false);

            if (repositoryHasVersionedItems)
            {
                this.mErrorMessage = "Cannot merge folders with versioned items";
                return MergeRepositoriestStatus.CannotMergeRepositoriesWithVersionedItems;
            }

            var repositoryHasItemsWithFeedback = await this.DoesSourceRepositoryHaveItemsWithFeedbackAsync().ConfigureAwait(false);

            if (repositoryHasItemsWithFeedback)
            {
                this.mErrorMessage = "Cannot merge folders with items with feedback";
                return MergeRepositoriestStatus.CannotMergeRepositoriesWithItemsWithFeedback;
            }

            return MergeRepositoriestStatus.Successful;
        }

        private bool VerifyTargetRepositoryExistsInFS()
        {
            return this.mFileSystem.DirectoryExists(this.mTargetRepositoryPath.FullPath);
        }

        private bool VerifyTargetRepositoryAndSourceRepositoryAreNotFromTheSameTree()
        {
            // Rejects equal paths, nested paths and containing paths. For example, with source
            // C:\Photos and target C:\Photos\2020, IsParentOf is true and the merge is refused.
            if (this.mSourceRepository.DirectoryPath == this.mTargetRepositoryPath ||
                this.mSourceRepository.DirectoryPath.IsParentOf(this.mTargetRepositoryPath) ||
                this.mSourceRepository.DirectoryPath.IsSubdirectoryOf(this.mTargetRepositoryPath))
            {
                return false;
            }

            return true;
        }

        private Task<bool> VerifyTargetRepositoryIsContainedInWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryCtx =>
            {
                // The target counts as part of the workspace if any one of the three tests passes;
                // false is returned only when all three fail.
                if (!RepositoriesHelper.ContainsPath(queryCtx, this.mTargetRepositoryPath) &&
                    !RepositoriesHelper.RootRepositoryExistsinWorkspace(queryCtx, this.mTargetRepositoryPath) &&
                    !RepositoriesHelper.HasCataloguedItemsForRepository(queryCtx, this.mTargetRepositoryPath))
                {
                    return false;
                }

                return true;
            });
        }

        private Task<bool> DoesSourceRepositoryHaveVersionedItemsAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().HasVersionsForRepository(this.mSourceRepository.DirectoryPath));
        }

        private Task<bool> DoesSourceRepositoryHaveItemsWithFeedbackAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemFeedbackContextsDataProvider().HasItemsWithFeedbackFromRepository(this.mSourceRepository.DirectoryPath));
        }

        private void GetMergeTargetRepository()
        {
            this.mMergeTarget = this.mRepositoryFactory.GetOrCreateRepository(this.mTargetRepositoryPath, RepositoryLoadOptions.None);
        }

        private void MergeRepositories(IWorkspaceCommandContext cmdCtx, ITransaction tx)
        {
            // Deleting the source repository comes last because each earlier step still looks up
            // data by the source directory path.
            TransferRepositoryAttributes(cmdCtx);

            MergeItems(cmdCtx, tx);

            UpdatePreviewPaths(cmdCtx);

            this.mRepositoriesTree.MergeRepositories(tx, this.mSourceRepository, this.mMergeTarget);

            // The event carries full path strings rather than repository objects, because the
            // source repository is deleted on the next line.
            cmdCtx.AddEvent(new RepositoriesMergedWorkspaceEvent(this.mSourceRepository.DirectoryPath.FullPath, this.mMergeTarget.DirectoryPath.FullPath));

            cmdCtx.DeleteRepository(this.mSourceRepository.DirectoryPath);
        }

        private void TransferRepositoryAttributes(IWorkspaceCommandContext cmdCtx)
        {
            this.mTransferedRepositoryAttributes = cmdCtx.GetDataProvider<IRepositoryAttributesDataProvider>()
                                                         .TransferAttributes(this.mSourceRepository.DirectoryPath, this.mMergeTarget.DirectoryPath);
        }

        private void MergeItems(IWorkspaceCommandContext cmdCtx, ITransaction tx)
        {
            var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
            // Source items from all subfolders are grouped by their directory. For example,
            // C:\S\a.jpg and C:\S\sub\b.jpg give the keys C:\S and C:\S\sub, each with its own
            // list.
            var sourceRepositoryItems = itemsDataProvider.FindItemsFromRepository(this.mSourceRepository.DirectoryPath, includeSubfolders: true, options: ItemLoadOptions.None).
                                                          ToDictionaryOfList(i => i.GetFilePath().DirectoryPath);

            // The target is grouped the same way, so each source folder can be matched with its
            // counterpart folder in a single dictionary lookup.
            var targetRepositoryItems = itemsDataProvider.FindItemsFromRepository(this.mMergeTarget.DirectoryPath, includeSubfolders: true, options: ItemLoadOptions.None).
                                                          ToDictionaryOfList(i => i.GetFilePath().DirectoryPath);

            // Items whose file name already exists at the mapped target location are merged into
            // that target item; all other items are returned to be moved.
            var itemEntitiesToTransfer = MergeItemsWithMatchingNames(cmdCtx, tx, sourceRepositoryItems, targetRepositoryItems);
            TransferNonMatchingItems(tx, itemEntitiesToTransfer);

            // Item attributes are transferred only after the items are merged or moved, so the
            // attributes follow the items to their new paths.
            this.mTransferedItemAttributes = cmdCtx.GetDataProvider<IItemAttributesDataProvider>()
                                                   .TransferAttributesFromRepository(this.mSourceRepository.DirectoryPath, this.mMergeTarget.DirectoryPath);
        }

        private void UpdatePreviewPaths(IWorkspaceCommandContext cmdCtx)
        {
            cmdCtx.GetDataProvider<IItemPreviewsDataProvider>()
                  .ReplaceDirectoryPath(this.mSourceRepository.DirectoryPath, this.mMergeTarget.DirectoryPath);
        }

        private IEnumerable<ItemEntity> MergeItemsWithMatchingNames(IWorkspaceCommandContext cmdCtx,
                                                                    ITransaction tx,
                                                                    Dictionary<DirectoryPath, List<ItemEntity>> sourceRepositoryItems,
                                                                    Dictionary<DirectoryPath, List<ItemEntity>> targetRepositoryItems)
        {
            var itemEntitiesWithUnmatchedName = new List<ItemEntity>();

            foreach (var sourceRepositoryItemsForDir in sourceRepositoryItems)
            {
                var sourceDirPath = sourceRepositoryItemsForDir.Key;
                var sourceItems = sourceRepositoryItemsForDir.Value;

                // Maps the folder into the target tree; for example, C:\S\sub with source C:\S and
                // target C:\T becomes C:\T\sub.
                var targetDirPath = sourceDirPath.ReplaceDirectory(this.mSourceRepository.DirectoryPath, this.mMergeTarget.DirectoryPath);

                List<ItemEntity> targetItems = null;

                // If the mapped folder has no catalogued items in the target, no name can match,
                // so the whole folder's items are queued for moving.
                if (!targetRepositoryItems.TryGetValue(targetDirPath, out targetItems))
                {
                    itemEntitiesWithUnmatchedName.AddRange(sourceItems);
                    continue;
                }

                foreach (var sourceItemEntity in sourceItems)
                {
                    // Names are compared with FileUtils.EqualFileNames rather than plain string
                    // equality. If several target items match, the first one in the list wins.
                    ItemEntity targetItemEntity = targetItems.FirstOrDefault(i => FileUtils.EqualFileNames(i.GetFileName(), sourceItemEntity.GetFileName()));
                    if (targetItemEntity == null)
                    {
                        itemEntitiesWithUnmatchedName.Add(sourceItemEntity);
                        continue;
                    }

                    var sourceItem = this.mItemsFactory.CreateItemFromEntity(tx, sourceItemEntity);
                    var targetItem = this.mItemsFactory.CreateItemFromEntity(tx, targetItemEntity);

                    // The target item keeps its own entity, and the catalogue data from the source
                    // item is folded into it.
                    var transferedCatalogueResults = targetItem.MergeCataloguedDataWith(tx, sourceItem);
                    var mergeEntitiesResult = ItemEntityMerger.MergeItemEntities(cmdCtx, sourceItemEntity, targetItemEntity, transferedCatalogueResults);

                    // Previews carried over from the source entity are recorded here and turned
                    // into custom previews after the command has saved its changes.
                    if (mergeEntitiesResult.TransferedPreviews.Any())
                    {
                        this.mItemsToUpdate.Add(Tuple.Create<BaseItem, IEnumerable<PreviewEntity>>(targetItem, mergeEntitiesResult.TransferedPreviews));
                    }

                    // Once its data has moved to the target entity, the source item is
                    // uncatalogued and its attributes are cleared, so no duplicate remains under
                    // the source path.
                    sourceItem.Uncatalogue(tx);
                    sourceItem.ClearAttributes(tx);
                }
            }

            return itemEntitiesWithUnmatchedName;
        }

        private void TransferNonMatchingItems(ITransaction tx, IEnumerable<ItemEntity> itemEntitiesToTransfer)
        {
            foreach (var itemEntity in itemEntitiesToTransfer)
            {
                // Computes where the file would sit under the target, for example C:\S\sub\b.jpg
                // becomes C:\T\sub\b.jpg.
                var targetItemPath = itemEntity.GetFilePath().ReplaceDirectory(this.mSourceRepository.DirectoryPath, this.mMergeTarget.DirectoryPath);
                var sourceItem = this.mItemsFactory.CreateItemFromEntity(tx, itemEntity);
                var targetItem = this.mItemsFactory.GetItemFor(targetItemPath);
                // The moved item may point to a file that does not yet exist under the target
                // folder; when the file does exist, a FileCreatedInFS domain event is raised for the new path.
                targetItem.IsFileMissingInFS = !this.mFileSystem.FileExists(targetItem.FilePath);
                if (!targetItem.IsFileMissingInFS)
                {
                    tx.AddDomainEvent(new FileCreatedInFS(targetItemPath));
                }

                // The same entity record is repointed to the target path instead of a new record
                // being created, so its existing data stays attached.
                itemEntity.ChangePath(targetItemPath);

                targetItem.TransferCataloguedDataFrom(tx, sourceItem);
                sourceItem.Uncatalogue(tx);

                // Previews are queued only when the source item had none, the target item is
                // flagged for custom previews and the entity actually carries preview entities.
                if (sourceItem.PreviewsState == ItemPreviewsState.NoPreviews &&
                    targetItem.PreviewsState.HasFlag(ItemPreviewsState.HasCustomPreviews) &&
                    itemEntity.Previews.Any())
                {
                    this.mItemsToUpdate.Add(Tuple.Create<BaseItem, IEnumerable<PreviewEntity>>(targetItem, itemEntity.Previews));
                }
            }
        }

        /// <summary>
        /// Applies the work collected during the command: attribute values to items and
        /// repositories, then the recorded custom previews.
        /// </summary>
        private void UpdateItemsAndRepositoriesAfterMerge(ITransaction tx)
        {
            foreach (var itemAttribute in this.mTransferedItemAttributes)
            {
                // Items are looked up by the attribute's file path, which after the transfer
                // points inside the target repository.
                var item = this.mItemsFactory.GetItemFor(itemAttribute.GetFilePath());
                itemAttribute.UpdateItem(item);
            }

            // Repository attributes are applied to the merge target and to its child repositories,
            // which include the folders just merged in from the source.
            this.mTransferedRepositoryAttributes.SetValuesToRepositoryAndChildren(this.mMergeTarget, tx);

            if (this.mItemsToUpdate.Any())
            {
                foreach (var itemToUpdate in this.mItemsToUpdate)
                {
                    var item = itemToUpdate.Item1;
                    var previews = this.mItemsFactory.CreatePreviews(itemToUpdate.Item2);

                    // The flag is checked again here; if the item no longer has custom previews,
                    // its queued previews are created but not added.
                    if (item.PreviewsState.HasFlag(ItemPreviewsState.HasCustomPreviews))
                    {
                        item.AddNewCustomPreviews(tx, previews);
                    }
                }
            }
        }
    }
}
