/*
 * Keeps the in-memory repositories tree, its items and the stored repository and item attributes
 * in step with repository workspace events: additions, removals, path changes, merges and color
 * changes. Observed events go through HandleEventAsync to handlers that change the tree inside
 * exclusive, committing transactions. Unobserved events go through HandleUnobservedEventAsync and
 * touch only the cached file info and the locally stored attributes. Hosted teamwork workspaces
 * skip every local attribute step. Each handler attaches an error callback that logs the
 * exception, and Initialize hooks module state changes so that a new repository attributes route
 * re-derives every repository color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.Repositories;
using ItemAttribute = Connecter.Model.BusinessObjects.ItemAttribute;
using PreviewEntity = Connecter.Model.BusinessObjects.PreviewEntity;
using RepositoryAttribute = Connecter.Model.BusinessObjects.RepositoryAttribute;

namespace Connecter.Teamwork.Repositories
{
    /// <summary>
    /// MEF exports this as a workspace events handler, and NonShared gives each importing consumer
    /// its own instance, so the PropertyChanged subscription made in Initialize belongs to that
    /// instance alone.
    /// </summary>
    [Export(typeof(IWorkspaceEventsHandler))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class RepositoriesSynchronizer : WorkspaceEventsHandlerBase
    {
        /// <summary>
        /// Services supplied once by the importing constructor; being readonly, none of them is
        /// reassigned afterwards.
        /// </summary>
        private readonly ITagsTree mTagsTree;
        private readonly IItemsCache mItemsCache;
        private readonly IItemsFactory mItemsFactory;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ICachedFileInfoDataProvider mCachedFileInfoDataProvider;

        /// <summary>
        /// Fixed identifier string for this handler, the same for every instance.
        /// </summary>
        public override String ID
        {
            get { return "RepositoriesSynchronizer"; }
        }

        /// <summary>
        /// MEF calls this constructor and supplies each service from the container; the arguments
        /// are stored as given, with no null checks.
        /// </summary>
        [ImportingConstructor]
        public RepositoriesSynchronizer(
            ITagsTree tagsTree,
            IItemsCache itemsCache,
            IItemsFactory itemsFactory,
            IRepositoriesTree repositoriesTree,
            ITeamworkModuleState teamworkModuleState,
            IRepositoriesManager repositoriesManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ITransactionManager transactionManager,
            ICachedFileInfoDataProvider cachedFileInfoDataProvider)
        {
            this.mTagsTree = tagsTree;
            this.mTeamworkModuleState = teamworkModuleState;
            this.mItemsCache = itemsCache;
            this.mItemsFactory = itemsFactory;
            this.mRepositoriesTree = repositoriesTree;
            this.mRepositoriesManager = repositoriesManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mTransactionManager = transactionManager;
            this.mCachedFileInfoDataProvider = cachedFileInfoDataProvider;
        }


        /// <summary>
        /// Subscribes to module state changes so that a later change of the repository attributes
        /// route triggers a color resync through OnTeamworkSettingsPropertyChangedEventHandler.
        /// </summary>
        public override WorkspaceEventsHandlerInitResult Initialize()
        {
            this.mTeamworkModuleState.PropertyChanged += this.OnTeamworkSettingsPropertyChangedEventHandler;
            return WorkspaceEventsHandlerInitResult.Keep;
        }

        /// <summary>
        /// Dispatches on the concrete event type, and the first matching type test wins. Any other
        /// event type gets an already completed task, so callers can await every event in the same
        /// way.
        /// </summary>
        public override Task HandleEventAsync(WorkspaceEventData eventData)
        {
            var evnt = eventData.Event;

            if (evnt is RepositoryAddedWorkspaceEvent)
            {
                return this.OnRepositoryAddedEventHandler((RepositoryAddedWorkspaceEvent)evnt);
            }
            if (evnt is RepositoryRemovedWorkspaceEvent)
            {
                return this.OnRepositoryRemovedEventHandler((RepositoryRemovedWorkspaceEvent)evnt);
            }
            if (evnt is RepositoryFullPathChangedWorkspaceEvent)
            {
                return this.OnRepositoryFullPathChangedEventHandler((RepositoryFullPathChangedWorkspaceEvent)evnt);
            }

            if (evnt is RepositoriesMergedWorkspaceEvent)
            {
                return this.OnRepositoriesMergedEventHandler((RepositoriesMergedWorkspaceEvent)evnt);
            }

            if (evnt is RepositoryColorChangedWorkspaceEvent)
            {
                return this.OnRepositoryColorChangedEventHandler((RepositoryColorChangedWorkspaceEvent)evnt);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// For hosted teamwork workspaces only a path change is acted on, by moving cached file
        /// info entries to the new directory; removals and merges then fall through to the
        /// completed task. For other workspaces a removal clears local attributes only when no root
        /// with that path remains stored, a merge re-points local attributes, and a path change
        /// does both the cache update and the re-pointing.
        /// </summary>
        public override Task HandleUnobservedEventAsync(IWorkspaceEvent evnt)
        {
            if (this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                if (evnt is RepositoryFullPathChangedWorkspaceEvent)
                {
                    var repoFullPathChanged = (RepositoryFullPathChangedWorkspaceEvent)evnt;


                    var oldRepoPath = DirectoryPath.Create(repoFullPathChanged.RepositoryFullPath);
                    var newRepoPath = DirectoryPath.Create(repoFullPathChanged.NewFullPath);

                    // The returned task is the OnError continuation, whose lambda logs the failure
                    // together with the old repository path.
                    return this.mCachedFileInfoDataProvider.UpdateCacheItemsDirectoryAsync(oldRepoPath, newRepoPath).OnError((ex) =>
                    {
                        Log.Error(ex, "Error while updating cache items from directory {0}", repoFullPathChanged.RepositoryFullPath);
                    }, TaskScheduler.Default);
                }

                return Task.FromResult(true);
            }

            if (evnt is RepositoryRemovedWorkspaceEvent)
            {
                return this.OnUnobservedRepositoryRemovedEventHandler((RepositoryRemovedWorkspaceEvent)evnt);
            }
            if (evnt is RepositoriesMergedWorkspaceEvent)
            {
                return this.OnUnobservedRepositoriesMergedEventHandler((RepositoriesMergedWorkspaceEvent)evnt);
            }
            if (evnt is RepositoryFullPathChangedWorkspaceEvent)
            {
                return this.OnUnobservedRepositoryFullPathChangedEventHandler((RepositoryFullPathChangedWorkspaceEvent)evnt);
            }
            return Task.FromResult(true);
        }

        #region event handlers

        /// <summary>
        /// Looks the repository up by its path and attaches it to the tree as a new root. A failure
        /// is logged with the path from the event.
        /// </summary>
        private Task OnRepositoryAddedEventHandler(RepositoryAddedWorkspaceEvent evnt)
        {
            return this.AddRootRepositoryAsync(evnt.RepositoryFullPath.ToDirectoryPath()).OnError((ex) =>
            {
                Log.Error(ex, "Error while processing RepositoryAddedWorkspaceEvent for {0}", evnt.RepositoryFullPath);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// A user root removal drops the repository from the tree and then clears local attributes
        /// conditionally. Any other removal goes straight to clearing the local attributes under
        /// the path.
        /// </summary>
        private Task OnRepositoryRemovedEventHandler(RepositoryRemovedWorkspaceEvent evnt)
        {
            if (evnt.IsUserRoot)
            {
                return this.RemoveRootRpositoryAsync(evnt.RepositoryFullPath.ToDirectoryPath()).OnError((ex) =>
                {
                    Log.Error(ex, "Error while handling RepositoryRemovedWorkspaceEvent for {0}", evnt.RepositoryFullPath);
                }, TaskScheduler.Default);
            }

            // Passing false skips the root existence check, so stored item and repository
            // attributes under this path and its subrepositories are deleted even when a root with
            // this path is still stored.
            return this.ClearLocalAttributesAsync(evnt.RepositoryFullPath.ToDirectoryPath(), false).OnError((ex) =>
            {
                Log.Error(ex, "Error while handling RepositoryRemovedWorkspaceEvent for {0}", evnt.RepositoryFullPath);
            }, TaskScheduler.Default);
        }

        private Task OnRepositoryFullPathChangedEventHandler(RepositoryFullPathChangedWorkspaceEvent evnt)
        {
            return this.ChangeRepositoryFullPathAsync(evnt.RepositoryFullPath.ToDirectoryPath(), evnt.NewFullPath.ToDirectoryPath()).OnError((ex) =>
            {
                Log.Error(ex, "Error while handling RepositoryFullPathChangedWorkspaceEvent for {0} to {1}", evnt.RepositoryFullPath, evnt.NewFullPath);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Folds the source repository into the target one: the tree merge, item rebuild and
        /// attribute transfer all run inside one exclusive transaction.
        /// </summary>
        private Task OnRepositoriesMergedEventHandler(RepositoriesMergedWorkspaceEvent evnt)
        {
            return this.MergeRepositoriesAsync(evnt.RepositoryFullPath.ToDirectoryPath(), evnt.TargetRepositoryFullPath.ToDirectoryPath()).OnError((ex) =>
            {
                Log.Error(ex, "Error while mergind repositories");
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// The color is applied to the tree here only when the route sends color to Shared storage.
        /// With a Local destination the event is acknowledged without changes, and colors come from
        /// local attributes in SyncLocalAttributesAsync or SyncRepositoriesColorsAsync instead.
        /// </summary>
        private Task OnRepositoryColorChangedEventHandler(RepositoryColorChangedWorkspaceEvent evnt)
        {
            var route = this.mTeamworkModuleState.RepositoryAttributesRoute;
            if (route.GetDestinationFor(RepositoryAttributeKeys.Color) == AttributesDestination.Shared)
            {
                return this.ChangeRepositoryColorAsync(evnt.RepositoryFullPath.ToDirectoryPath(), evnt.Color).OnError((ex) =>
                {
                    Log.Error(ex, "Error while changind repository color");
                }, TaskScheduler.Default);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Passes true, so the local attributes survive when the store still holds a root with the
        /// same path.
        /// </summary>
        private Task OnUnobservedRepositoryRemovedEventHandler(RepositoryRemovedWorkspaceEvent evnt)
        {
            return this.ClearLocalAttributesAsync(evnt.RepositoryFullPath.ToDirectoryPath(), true).OnError((ex) =>
            {
                Log.Error(ex, "error while handling unobserved RepositoryRemovedWorkspaceEvent");
            }, TaskScheduler.Default);
        }

        private Task OnUnobservedRepositoriesMergedEventHandler(RepositoriesMergedWorkspaceEvent evnt)
        {
            return this.SyncLocalAttributesAsync(
                evnt.RepositoryFullPath.ToDirectoryPath(),
                evnt.TargetRepositoryFullPath.ToDirectoryPath()).OnError((ex) =>
                    {
                        Log.Error(ex, "error while handling unobserved RepositoriesMergedWorkspaceEvent");
                    }, TaskScheduler.Default);
        }

        /// <summary>
        /// Both tasks are started before either is awaited, so the cache move and the attribute
        /// re-pointing run concurrently. Each has its own logging continuation, and WhenAll waits
        /// for both continuations to finish.
        /// </summary>
        private async Task OnUnobservedRepositoryFullPathChangedEventHandler(RepositoryFullPathChangedWorkspaceEvent evnt)
        {
            var cacheTask = this.mCachedFileInfoDataProvider.UpdateCacheItemsDirectoryAsync(DirectoryPath.Create(evnt.RepositoryFullPath), DirectoryPath.Create(evnt.NewFullPath)).OnError((ex) =>
            {
                Log.Error(ex, "Error while updating cache items from directory {0}", evnt.RepositoryFullPath);
            }, TaskScheduler.Default);

            var localTask = this.SyncLocalAttributesAsync(
            evnt.RepositoryFullPath.ToDirectoryPath(),
            evnt.NewFullPath.ToDirectoryPath()).OnError((ex) =>
            {
                Log.Error(ex, "error while handling unobserved RepositoryFullPathChangedWorkspaceEvent");
            }, TaskScheduler.Default);

            await Task.WhenAll(cacheTask, localTask);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Runs inside an exclusive transaction that is committed at the end. A null lookup result,
        /// meaning no repository at the path, leaves the tree untouched.
        /// </summary>
        private Task AddRootRepositoryAsync(DirectoryPath repositoryPath)
        {
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                var repository = await this.mRepositoriesManager.GetRepositoryAsync(repositoryPath).ConfigureAwait(false);
                if (repository != null)
                {
                    this.mRepositoriesTree.AddNewRootRepository(tx, repository);
                }
            });
        }

        /// <summary>
        /// The tree removal happens inside an exclusive transaction, and the attribute cleanup
        /// follows only after that transaction has finished.
        /// </summary>
        private async Task RemoveRootRpositoryAsync(DirectoryPath repositoryPath)
        {
            await this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, tx =>
            {
                var repo = this.mRepositoriesTree.TrGetRepository(repositoryPath);
                if (repo != null)
                {
                    // The repository and its children are removed only when no root in the tree
                    // contains the path. For example, if a root at C:\a remains and C:\a\b counts
                    // as its subdirectory, removing root C:\a\b leaves that repository and its
                    // children in the tree.
                    if (!this.mRepositoriesTree.GetRootRepositories().Any(r => repositoryPath.IsSubdirectoryOf(r.DirectoryPath)))
                    {
                        this.mRepositoriesTree.RemoveRepositoryAndChildren(tx, repo);
                    }
                }
            }).ConfigureAwait(false);

            // Started without being awaited, so the task returned by this method can complete
            // before the cleanup does, and the cleanup's own errors are logged here. Passing true
            // keeps the attributes when the store still has a root at this path.
            this.ClearLocalAttributesAsync(repositoryPath, true).ContinueOnDefaultContext().OnError(ex =>
            {
                Log.Error(ex, "Error while clearing local attributes for repository {0}", repositoryPath);
            });
        }

        /// <summary>
        /// Steps run in this order: the repository takes the new path, the stored attribute paths
        /// are rewritten, a first-level filesystem sync is started, and finally the user-root flag
        /// is set from whether the root repositories store has an entry for the repository's path.
        /// </summary>
        private Task ChangeRepositoryFullPathAsync(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                var repository = await this.mRepositoriesManager.GetRepositoryAsync(oldRepositoryPath).ConfigureAwait(false) as Repository;
                
                repository.ChangeDirectoryPath(tx, newRepositoryPath);
                await this.UpdateAttributeFullPaths(oldRepositoryPath, newRepositoryPath).ConfigureAwait(false);

                // The sync is not awaited, so the transaction can commit before the sync finishes,
                // and sync errors are only logged.
                this.mRepositoriesManager.SyncRepositoryWithFSAsync(repository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly).ContinueOnDefaultContext().OnError((ex) =>
                {
                    Log.Error(ex, "Error while updating repository");
                });

                // The query runs after ChangeDirectoryPath, with the repository's DirectoryPath as
                // it stands at that point.
                var isRootRepository = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                    queryContext.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>().ExistsWithPath(repository.DirectoryPath)).ConfigureAwait(false);

                this.mRepositoriesTree.ChangeUserRoot(tx, repository, isRootRepository);
            });
        }

        /// <summary>
        /// Steps run in this order: the tree merge first, then items stored under the target path
        /// are rebuilt and re-tagged, and then attributes are transferred. All three steps run
        /// inside one exclusive transaction.
        /// </summary>
        private Task MergeRepositoriesAsync(DirectoryPath repositoryPath, DirectoryPath targetRepositoryPath)
        {
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                var repository = await this.mRepositoriesManager.GetRepositoryAsync(repositoryPath).ConfigureAwait(false) as Repository;
                var targetRepository = await this.mRepositoriesManager.GetRepositoryAsync(targetRepositoryPath).ConfigureAwait(false) as Repository;

                this.mRepositoriesTree.MergeRepositories(tx, repository, targetRepository);
                await this.SyncItemsFromRepositoryWithWorkspaceAsync(tx, targetRepository.DirectoryPath).ConfigureAwait(false);
                await this.TransferRepositoryAttributes(tx, repository, targetRepository).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// An unknown path leaves the tree unchanged. A null or empty value clears the color. If
        /// the conversion throws, the error is logged and the assignment is skipped, so the
        /// previous color stays in place.
        /// </summary>
        private Task ChangeRepositoryColorAsync(DirectoryPath repositoryPath, String colorValue)
        {
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, tx =>
            {
                var repository = this.mRepositoriesTree.TrGetRepository(repositoryPath) as Repository;
                if (repository == null)
                {
                    return;
                }

                if (colorValue.IsNullOrEmpty())
                {
                    repository.Color = null;
                    return;
                }

                try
                {
                    repository.Color = ColorRepositoryAttributeDescriptor.TryCreateColorFromAttributeValue(colorValue);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while converting string attribute to Color");
                }
            });
        }

        /// <summary>
        /// Every repository's color is reset to null, and then the stored Color attributes are
        /// handed to SetValues for each repository. A repository without a stored color attribute
        /// is left with null.
        /// </summary>
        private Task SyncRepositoriesColorsAsync()
        {
            return this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                var attributes = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                    queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().Find(a => a.Attribute == RepositoryAttributeKeys.Color)).ConfigureAwait(false);

                // Groups the attribute rows by directory path, so several rows for the same
                // repository end up in one list.
                var attrByRepository = attributes.ToDictionaryOfList(a => a.GetDirectoryPath());

                foreach (Repository repository in this.mRepositoriesTree.GetAllRepositories())
                {
                    repository.Color = null;

                    attrByRepository.SetValues(repository, tx);
                }
            });
        }

        /// <summary>
        /// A hosted teamwork workspace returns a completed task and leaves storage untouched.
        /// Otherwise one saved command rewrites the paths of both item and repository attributes.
        /// Unlike SyncLocalAttributesAsync, this method does not push the results onto in-memory
        /// objects.
        /// </summary>
        private Task UpdateAttributeFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            if (this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                return Task.FromResult(true);
            }

            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, commandContext =>
            {
                /* Item Attributes */
                commandContext.GetDataProvider<IItemAttributesDataProvider>().UpdateAttributePathsFromRepository(oldRepositoryPath, newRepositoryPath);

                /* Repository Attributes */
                commandContext.GetDataProvider<ILocalRepositoryAttributesDataProvider>().UpdateAttributesFullPaths(oldRepositoryPath, newRepositoryPath);
            });
        }

        /// <summary>
        /// Works in two phases. The query only reads item entities and their image previews into a
        /// list, and items are then created and tagged under the caller's transaction after the
        /// query has finished.
        /// </summary>
        private async Task SyncItemsFromRepositoryWithWorkspaceAsync(ITransaction transaction, DirectoryPath repositoryPath)
        {
            var itemsData = new List<Tuple<ItemEntity, IEnumerable<PreviewEntity>>>();

            await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                var previewsProvider = queryContext.GetDataProvider<IItemPreviewsDataProvider>();
                var itemsEntites = queryContext.GetDataProvider<IItemsDataProvider>().FindItemsFromRepository(repositoryPath, true, ItemLoadOptions.None);
                foreach (var itemEntity in itemsEntites)
                {
                    var previews = previewsProvider.FindImagePreviews(itemEntity.ID);
                    itemsData.Add(Tuple.Create<ItemEntity, IEnumerable<PreviewEntity>>(itemEntity, previews));
                }
            }).ConfigureAwait(false);

            foreach (var data in itemsData)
            {
                var itemEntity = data.Item1;
                var previews = data.Item2;

                var item = this.mItemsFactory.CreateItemFromEntity(transaction, itemEntity);

                foreach (var tagEntity in itemEntity.Tags)
                {
                    // A tag ID that is not found in the tags tree, or that is not a Tag, is
                    // skipped without any error.
                    var tag = this.mTagsTree.TryGetTagByID(tagEntity.ID) as Tag;
                    if (tag != null)
                    {
                        tag.TagItem(transaction, item);
                    }
                }

                // Custom previews are synchronized only when the store has previews for the item
                // and the item already has its custom previews loaded. In every other case the
                // item's previews are left as they are.
                if (previews.Any() && item.PreviewsState.HasFlag(ItemPreviewsState.CustomPreviewsLoaded))
                {
                    item.SynchronizeCustomPreviews(transaction, this.mItemsFactory.CreatePreviews(previews));
                }
            }
        }

        /// <summary>
        /// A hosted teamwork workspace returns without transferring anything. Otherwise one command
        /// moves the item and repository attributes to the target path, saves them and returns both
        /// sets. The repository set is then applied to the target and its children, and each item
        /// attribute is applied to the item found for its file path.
        /// </summary>
        private async Task TransferRepositoryAttributes(ITransaction transaction, Repository repository, Repository targetRepository)
        {
            if (this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                return;
            }

            var t = await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
            {
                var itemAttributes = commandContext.GetDataProvider<IItemAttributesDataProvider>().TransferAttributesFromRepository(repository.DirectoryPath, targetRepository.DirectoryPath);
                var repoAttributes = commandContext.GetDataProvider<IRepositoryAttributesDataProvider>().TransferAttributes(repository.DirectoryPath, targetRepository.DirectoryPath);
                commandContext.SaveChanges();
                return Tuple.Create(repoAttributes, itemAttributes);
            }).ConfigureAwait(false);

            /* update repository */
            var repositoryAttributes = t.Item1;
            repositoryAttributes.SetValuesToRepositoryAndChildren(targetRepository, transaction);

            /* update items*/
            var itemAttributes = t.Item2;
            foreach (var itemAttribute in itemAttributes)
            {
                var item = this.mItemsFactory.GetItemFor(itemAttribute.GetFilePath());
                itemAttribute.UpdateItem(transaction, item);
            }
        }

        /// <summary>
        /// Applies only to non-hosted workspaces. Stored paths are rewritten in one saved command,
        /// and the returned attributes are then pushed onto in-memory items and repositories in up
        /// to two background tasks, both awaited before the transaction commits.
        /// </summary>
        private async Task SyncLocalAttributesAsync(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            if (this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType != WorkspaceType.HostedTeamwork)
            {
                await this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
                {
                    //attributes
                    var t = await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
                    {
                        var itemAttributes = commandContext.GetDataProvider<IItemAttributesDataProvider>().UpdateAttributePathsFromRepository(oldRepositoryPath, newRepositoryPath);
                        var repositoryAttributes = commandContext.GetDataProvider<ILocalRepositoryAttributesDataProvider>().UpdateAttributesFullPaths(oldRepositoryPath, newRepositoryPath);
                        commandContext.SaveChanges();
                        return Tuple.Create(repositoryAttributes, itemAttributes);
                    }).ConfigureAwait(false);

                    // A null task means that update was not started, and only started tasks are
                    // awaited.
                    Task updateItemsTask = null;
                    Task updateRepositoriesTask = null;

                    /* update items */
                    var itemAttributes = t.Item2;
                    if (itemAttributes.Any())
                    {
                        Action updateItems = () =>
                        {
                            // Selects by string prefix on the encoded full path, so with a new
                            // path C:\repo an item at C:\repo\img.png is included.
                            var items = this.mItemsCache.Items.Where(i => i.FilePath.FullPathEnc.StartsWith(newRepositoryPath.FullPathEnc));
                            itemAttributes.Update(items);
                        };
                        updateItemsTask = Task.Run(updateItems);
                    }

                    /* update repository */
                    var repositoryAttributes = t.Item1;
                    var route = this.mTeamworkModuleState.RepositoryAttributesRoute;
                    // Repository attributes are applied only when some were re-pointed and the
                    // route sends color to Local storage.
                    if (repositoryAttributes.Any() && route.GetDestinationFor(RepositoryAttributeKeys.Color) == AttributesDestination.Local)
                    {
                        Action updateRepositories = () =>
                        {
                            // Only repositories whose path lies under the new repository path
                            // receive the values.
                            var repositories = this.mRepositoriesTree.GetAllRepositories().Where(i => i.DirectoryPath.IsSubdirectoryOf(newRepositoryPath));
                            repositoryAttributes.SetValues(repositories, tx);
                        };
                        updateRepositoriesTask = Task.Run(updateRepositories);
                    }

                    if (updateItemsTask != null)
                    {
                        await updateItemsTask.ConfigureAwait(false);
                    }
                    if (updateRepositoriesTask != null)
                    {
                        await updateRepositoriesTask.ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies only to non-hosted workspaces. With removeOnlyIfRootNotInDB true, an existing
        /// stored root at the path ends the method with nothing deleted. Otherwise one saved
        /// command deletes the stored item and repository attributes for the path and its
        /// subrepositories, and in-memory objects are not touched.
        /// </summary>
        private async Task ClearLocalAttributesAsync(DirectoryPath repositoryPath, Boolean removeOnlyIfRootNotInDB)
        {
            if (this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType != WorkspaceType.HostedTeamwork)
            {
                if (removeOnlyIfRootNotInDB)
                {
                    var rootExists = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                        queryContext.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>().ExistsWithPath(repositoryPath)).ConfigureAwait(false);

                    if (rootExists)
                    {
                        return;
                    }
                }

                await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, commandContext =>
                {
                    /* Item Attributes */
                    commandContext.GetDataProvider<IItemAttributesDataProvider>().DeleteAttributesFromRepository(repositoryPath, includeSubrepositories: true);

                    /* Repository Attributes */
                    commandContext.GetDataProvider<ILocalRepositoryAttributesDataProvider>().DeleteAttributes(repositoryPath, includeSubrepositories: true);
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only a change of the repository attributes route triggers the color resync. The resync
        /// is started without being awaited, and its errors are logged.
        /// </summary>
        void OnTeamworkSettingsPropertyChangedEventHandler(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The compared name is taken from the property expression, so the string stays tied to
            // the RepositoryAttributesRoute property.
            if (e.PropertyName == ExpressionsUtils.GetPropertyName<AttributesRoute>(() => this.mTeamworkModuleState.RepositoryAttributesRoute))
            {
                this.SyncRepositoriesColorsAsync().OnError(ex =>
                {
                    Log.Error(ex, "Error while synchronizing repositories color when changing attributes route");
                }, TaskScheduler.Default);
            }
        }
        #endregion

    }
}
