/*
 * Keeps the parent-child links of the repositories tree in step with catalogue and file-system
 * events that arrive on the message bus. When catalogued items land in a folder not yet in the
 * tree, the repository factory creates the folders between it and the nearest cached ancestor, and
 * they are linked from the top down. Uncataloguing an item, removing non-root repositories,
 * clearing a user-root flag or a branch going missing prunes branches upward while each node is
 * missing on disk and has no catalogued items. A branch that reappears instead gets the creation
 * and modification dates of its nodes refreshed.
 */
using sybelio.IO;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Model.Repositories
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RepositoriesTreeParentChildSynchronizer : ApplicationComponentBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        [ImportingConstructor]
        public RepositoriesTreeParentChildSynchronizer(IFileSystem fileSystem,
            IRepositoriesTree repositoriesTree, IRepositoryFactory repositoryFactory,
            IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mRepositoryFactory = repositoryFactory;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public override AppComponentInitResult Initialize()
        {
            base.Initialize();

            MessageBus.RegisterEventHandler<ItemIsCataloguedChanged>(
                OnItemCataloguedStateChangedEventHandler);

            MessageBus.RegisterEventHandler<CataloguedItemsAdded>(
                OnCataloguedItemsAddedEventHandler);

            MessageBus.RegisterEventHandler<RepositoriesRemoved>(
                OnRepositoriesRemovedEventHandler);

            MessageBus.RegisterEventHandler<RepositoryIsUserRootChanged>(
                OnRepositoryUserRootStateChangedEventHandler);

            MessageBus.RegisterEventHandler<RepositoryBranchMissingStateChanged>(
                OnRepositoryBranchMissingStateChangedEventHandler);

            return AppComponentInitResult.Keep;
        }

        /// <summary>
        /// Detaches the node from its parent if it is removable, then repeats on the parent, so a
        /// chain of empty missing folders collapses upward until a node is kept or has no parent.
        /// Returns true only if this node itself was detached, and a node with no parent is never
        /// removed. The argument must be a concrete Repository, because the cast throws otherwise.
        /// </summary>
        private bool TryRemoveBranch(IRepository repo)
        {
            var repository = (Repository)repo;
            var repoParent = repository.Parent;

            if (repoParent != null && CanRemoveBranch(repository))
            {
                repoParent.RemoveChild(repository);
                TryRemoveBranch(repoParent);
                return true;
            }

            return false;
        }

        private bool CanRemoveBranch(Repository repository)
        {
            // A node can be removed only while its folder is missing on disk and the workspace
            // reports no catalogued items for it.
            return repository.IsMissingInFS &&
                !mWorkspaceServiceProvider.HasCataloguedItemsForRepository(repository, true);
        }

        private void OnRepositoriesRemovedEventHandler(RepositoriesRemoved evnt)
        {
            // Removed user roots are left alone, and only non-root removals lead to pruning of
            // former ancestors.
            if (evnt.WereUserRoots)
            {
                return;
            }

            foreach (Repository repository in evnt.Repositories)
            {
                var parent = repository.Parent;

                // With no parent link, the owning node is found in the tree by the parent
                // directory path and pruned directly, since pruning the repository itself would
                // stop at the missing link.
                if (parent == null)
                {
                    DirectoryPath parentPath = repository.DirectoryPath.Parent;
                    if (parentPath != null)
                    {
                        parent = mRepositoriesTree.TrGetRepository(parentPath) as Repository;
                    }

                    if (parent != null)
                    {
                        TryRemoveBranch(parent);
                    }
                }

                // Runs in both cases and has no effect on a node whose parent is null.
                TryRemoveBranch(repository);
            }
        }

        private void OnCataloguedItemsAddedEventHandler(CataloguedItemsAdded evnt)
        {
            foreach (IBaseItem file in evnt.Items)
            {
                if (mRepositoriesTree.ContainsRepository(file.DirectoryPath))
                    continue;

                List<DirectoryPath> directoryPathList = new List<DirectoryPath>();
                directoryPathList.Add(file.DirectoryPath);
                Repository existingDirectoryRepository = null;

                // Collects the item's folder and each uncached ancestor, child first, until a
                // cached ancestor is found. For an item in A\B\C with only A cached, the list is
                // [A\B\C, A\B] and A is the attach point. If no ancestor is cached, nothing is
                // created.
                DirectoryPath parentFolder = file.DirectoryPath.Parent;
                while (parentFolder != null)
                {
                    if (!mRepositoriesTree.ContainsRepository(parentFolder))
                    {
                        directoryPathList.Add(parentFolder);
                        parentFolder = parentFolder.Parent;
                    }
                    else
                    {
                        existingDirectoryRepository = mRepositoriesTree.TrGetRepository(
                            parentFolder) as Repository;

                        break;
                    }
                }


                if (existingDirectoryRepository != null)
                {
                    // Walks the list backwards so each new node hangs under the node made just
                    // before it: first A\B under A, then A\B\C under A\B. The factory caches new
                    // nodes, so later items in the same event stop at them.
                    for (var j = directoryPathList.Count - 1; j > -1; j--)
                    {
                        var repository = mRepositoryFactory.GetOrCreateRepository(
                            directoryPathList[j], RepositoryLoadOptions.None);

                        existingDirectoryRepository.AddChild(repository);
                        existingDirectoryRepository = repository;
                    }
                }
            }
        }

        private void OnItemCataloguedStateChangedEventHandler(ItemIsCataloguedChanged evnt)
        {
            IBaseItem item = evnt.Item;

            // Only a switch to uncatalogued can make the item's folder removable.
            if (!item.IsCatalogued)
            {
                Repository repo = mRepositoriesTree.TrGetRepository(item.FilePath.DirectoryPath) as
                    Repository;

                if (repo != null)
                {
                    TryRemoveBranch(repo);
                }
            }
        }

        private void OnRepositoryUserRootStateChangedEventHandler(RepositoryIsUserRootChanged evnt)
        {
            if (!evnt.Repository.IsUserRoot)
            {
                TryRemoveBranch(evnt.Repository);
            }
        }

        private void OnRepositoryBranchMissingStateChangedEventHandler(
            RepositoryBranchMissingStateChanged evnt)
        {
            var branchParent = (Repository)evnt.BranchParent;

            // Tries each node of the branch and stops at the first one detached, because
            // TryRemoveBranch has already walked up from it through its ancestors.
            if (branchParent.IsMissingInFS)
            {
                foreach (Repository repo in branchParent.DescendantsAndSelf())
                {
                    if (TryRemoveBranch(repo))
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (Repository repo in branchParent.DescendantsAndSelf())
                {
                    // The branch is back on disk, so dates are re-read from the file system for
                    // each node that is present there.
                    if (!repo.IsMissingInFS)
                    {
                        try
                        {
                            var di = mFileSystem.GetDirectoryInfo(repo.DirectoryPath.FullPath);
                            repo.DateCreated = di.CreationTime;
                            repo.DateModified = di.LastWriteTime;
                        }
                        catch (Exception)
                        {
                            // ignore because branch might not exist for users with updated data on
                            // model created by another user
                        }
                    }
                }
            }
        }
    }
}
