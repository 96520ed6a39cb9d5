/*
 * Supplies the items of one repository directory in Normal mode. OnSupplyItems runs
 * SupplyItemsAsync in the background and, on the captured context, turns its result into
 * SupplyError, CancelSupply or EndSupply. The task first brings the repository's missing flag in
 * line with the file system. It then enumerates the items through the items manager with type and
 * folder filters and adds them to the container. Items go in directly, or in batches when child
 * repositories are included. The item count in the container decides whether a faulted container
 * is kept or disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using sybelio.Diagnostics;
using sybelio.IO;

using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    class RepositoryItemsSupplyAction : ItemsFromRepositoriesSupplyActionBase
    {
        /// <summary>
        /// A batch is flushed once it holds more than this many items, that is 5001 or more.
        /// </summary>
        const int MinItemsToSupplyCount = 5000;
        /// <summary>
        /// A faulted supply keeps its container only at 10000 or more items; e.g. at 9999,
        /// DisposeIfFauled is true and CanSupplyContainerIfFauled is false.
        /// </summary>
        const int DisposeIfFauledItemsCountThreshold = 10000;

        readonly IRepository mRepository;
        readonly IRepositoriesManager mRepositoriesManager;

        readonly bool mIncludeChildRepositories;

        protected override bool IncludeChildRepositories
        {
            get
            {
                return mIncludeChildRepositories;
            }
        }

        protected override bool CanSupplyContainerIfCompleted
        {
            get
            {
                // A completed container is reused only while the repository directory still
                // exists.
                return mFileSystem.DirectoryExists(mRepository.DirectoryPath);
            }
        }

        protected override bool CanSupplyContainerIfFauled
        {
            get
            {
                return mItemsContainer.Count >= DisposeIfFauledItemsCountThreshold;
            }
        }

        public override bool DisposeIfFauled
        {
            get
            {
                return mItemsContainer.Count < DisposeIfFauledItemsCountThreshold;
            }
        }

        public RepositoryItemsSupplyAction(IItemTypeSystem typeSystem,
            IFileSystem fileSystem, ISettingsManager settingsManager,
            IItemsManager itemsManager, IRepositoriesManager repositoriesManager,
            IRepository repository)
            : base(typeSystem, fileSystem, itemsManager, settingsManager)
        {
            mRepository = repository;
            mRepositoriesManager = repositoriesManager;

            // Computed once here. CanSupplyItems compares it with the selected repository's
            // current value, so if that setting changes, this action no longer matches.
            mIncludeChildRepositories = mRepository.ShouldIncludeChildRepositoriesWhenSupplying();

            SetRepositories(new [] { repository });
        }

        public override bool CanSupplyItems(ICurrentStateService stateService)
        {
            // Example: the same repository is selected but its include-children setting has
            // flipped, so this returns false.
            return
                stateService.ItemsMode == ItemsSupplyMode.Normal &&
                mRepository.Equals(stateService.SelectedRepository) &&
                (IncludeChildRepositories == stateService.SelectedRepository.ShouldIncludeChildRepositoriesWhenSupplying());
        }

        protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            SupplyItemsAsync(subscription)
                .CaptureContext()
                .OnError((Exception ex) =>
                {
                    SupplyError(ex, subscription);
                })
                .OnCanceled(() =>
                {
                    CancelSupply(subscription);
                })
                .WhenDone(() =>
                {
                    EndSupply(subscription);
                });
        }

        Task SupplyItemsAsync(SupplySubscription<IItemsContainer> subscription)
        {
            // The subscription token cancels both the start of the task and the enumeration.
            return Task.Run(async () =>
                {
                    // If the directory has reappeared, a first-level sync starts without being
                    // awaited and its errors are only logged. The enumeration below runs in either
                    // case.
                    if (mRepository.IsMissingInFS)
                    {
                        if (mFileSystem.DirectoryExists(mRepository.DirectoryPath))
                        {
                            mRepositoriesManager.SyncRepositoryWithFSAsync(mRepository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly)
                                .ContinueOnDefaultContext()
                                .OnError((Exception ex) =>
                                {
                                    Log.Error(ex, "Error while updating repository");
                                });
                        }
                        //Else - dir is still missing so no point to update repo items.
                        //When repo path is added to wathing dirs, the repo
                        //will become available and its content will be updated.                    
                    }
                    else
                    {
                        ((Model.BusinessObjects.Repository)mRepository).IsMissingInFS =
                            !mFileSystem.DirectoryExists(mRepository.DirectoryPath);
                    }

                    var directoryPath = mRepository.DirectoryPath;

                    var includeChildRepositories = this.IncludeChildRepositories;

                    var rootRepositoryItemsIncludeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);

                    // The global folder-name ignore list applies only when child repositories are
                    // included; otherwise the ignore filter is empty.
                    var rootRepositoryItemsIgnoreFilter = this.IncludeChildRepositories ?
                        FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList) : new FilesFilter();                    

                    var enumOptions = new RepositoryEnumerationOptions(includeChildRepositories,
                        rootRepositoryItemsIncludeFilter, rootRepositoryItemsIgnoreFilter);

                    if (!this.IncludeChildRepositories)
                    {
                        await mItemsManager.EnumerateItemsFromRepositoryAsync(directoryPath, enumOptions,
                            subscription.CancellationToken, (items) =>
                            {
                                // Each batch from the callback goes straight into the container.
                                mItemsContainer.AddRange(items.CreateSupplyResults());
                            }).ConfigureAwait(false);
                    }
                    else //Save mem for huge repo
                    {
                        // Example: callbacks of 3000 items give 3000 (no flush), then 6000, which
                        // is over 5000, so all 6000 are flushed and the list is cleared.
                        var itemsBatch = new List<IBaseItem>();

                        await mItemsManager.EnumerateItemsFromRepositoryAsync(directoryPath, enumOptions,
                            subscription.CancellationToken, (items) =>
                            {
                                itemsBatch.AddRange(items);

                                if (itemsBatch.Count > MinItemsToSupplyCount)
                                {
                                    mItemsContainer.AddRange(itemsBatch.CreateSupplyResults());
                                    itemsBatch.Clear();
                                }
                            }).ConfigureAwait(false);

                        // The remainder below the threshold is flushed once the enumeration
                        // completes.
                        if (itemsBatch.Count > 0)
                            mItemsContainer.AddRange(itemsBatch.CreateSupplyResults());
                    }
                }, subscription.CancellationToken);
        }
    }
}
