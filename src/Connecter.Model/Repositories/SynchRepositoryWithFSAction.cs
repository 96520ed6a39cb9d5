/*
 * Brings one repository and its cached items in line with the file system, then optionally repeats
 * the process for child repositories. Execute holds the repository's SyncObject lock for the whole
 * pass. During that pass a proxy records file-system state, items and immediate subdirectories are
 * checked, and children found on disk are marked. ApplyChanges then flags unmarked children as
 * missing, writes the proxy back with UpdateRepositoryBranch, and only then starts child syncs.
 * Those child syncs run inside the parent's lock, each taking its own child's lock in turn.
 */
using Connecter.Common;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Repositories
{
    internal class SynchRepositoryWithFSAction
    {
        private readonly IItemsCache mItemsCache;
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly SynchRepositoryWithFSActionParams mParams;

        public SynchRepositoryWithFSAction(IItemsCache itemsCache, IFileSystem fileSystem, IRepositoryFactory repositoryFactory, SynchRepositoryWithFSActionParams prms)
        {
            mItemsCache = itemsCache;
            mFileSystem = fileSystem;
            mRepositoryFactory = repositoryFactory;
            mParams = prms;
        }

        public void Execute()
        {
            // Changes are collected on the proxy and written back to the repository at the end, so
            // every mark set below must be made before ApplyChanges runs.
            var repoProxy = new RepositoryProxy(mFileSystem, mParams.Repository);

            lock (repoProxy.Repository.SyncObject)
            {
                repoProxy.PerformFSPropertiesChecks();
                // When the directory itself is gone, no subdirectories are enumerated. The proxy
                // is written back with UpdateRepository, and every cached item under the directory
                // is flagged missing.
                if (repoProxy.IsMissingInFS)
                {
                    HandleRepositoryIsMissingInFS(repoProxy);
                    return;
                }

                CheckItemsMissingInFSStatus(repoProxy);
                SyncChangesInChildRepositoriesWithFS(repoProxy);

                ApplyChanges(repoProxy);
            }

        }

        private void HandleRepositoryIsMissingInFS(RepositoryProxy repoProxy)
        {
            repoProxy.UpdateRepository();

            var items = mItemsCache.Items.Where(i => i.FilePath.DirectoryPath == mParams.Repository.DirectoryPath);
            foreach (var item in items)
            {
                item.IsFileMissingInFS = true;
            }
        }

        private void CheckItemsMissingInFSStatus(RepositoryProxy repoProxy)
        {
            // Each item's flag is recomputed from a FileExists call, so items whose files came
            // back are cleared, and newly missing ones are set.
            var items = mItemsCache.Items.Where(i => i.DirectoryPath == repoProxy.DirectoryPath);
            foreach (var item in items)
            {
                item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
            }
        }

        /// <summary>
        /// Only direct subdirectories are considered. Example: a proxy with children A and B, on a
        /// disk holding A and C, marks A and clears its missing flag, adds C as a new marked child,
        /// and leaves B unmarked so that ApplyChanges later flags it missing.
        /// </summary>
        private void SyncChangesInChildRepositoriesWithFS(RepositoryProxy repoProxy)
        {
            var childDirectoryPaths = new List<DirectoryPath>();
            mFileSystem.SafelyEnumerateSubdirectories(repoProxy.DirectoryPath.FullPath, System.IO.SearchOption.TopDirectoryOnly, path => childDirectoryPaths.Add(DirectoryPath.Create(path)));
            foreach (var childDirectoryPath in childDirectoryPaths)
            {
                RepositoryProxy childRepoProxy;
                childRepoProxy = repoProxy.AllChildren.FirstOrDefault(c => c.DirectoryPath.Equals(childDirectoryPath));
                if (null != childRepoProxy)
                {
                    childRepoProxy.IsMarked = true;
                    childRepoProxy.IsMissingInFS = false;
                    continue;
                }

                var childDirectoryInfo = mFileSystem.GetDirectoryInfo(childDirectoryPath.FullPath);
                if (childDirectoryInfo.Attributes.HasFlag(System.IO.FileAttributes.System))
                {
                    //directory is a system folder
                    continue;
                }

                // Unknown, non-system subdirectories are fetched or created with no load options
                // and attached to the proxy. They are marked so that ApplyChanges does not treat
                // them as missing.
                var child = mRepositoryFactory.GetOrCreateRepository(
                    childDirectoryPath,
                    RepositoryLoadOptions.None
                    );

                childRepoProxy = repoProxy.AddChild(child);
                childRepoProxy.IsMarked = true;
            }
        }

        private void SynchChildRepository(Repository child)
        {
            var action = new SynchRepositoryWithFSAction(
                mItemsCache,
                mFileSystem,
                mRepositoryFactory,
                new SynchRepositoryWithFSActionParams(child, mParams.SyncOptions));
            action.Execute();
        }

        private void ApplyChanges(RepositoryProxy repoProxy)
        {
            var reposToSynch = new List<Repository>();
            foreach (var child in repoProxy.AllChildren)
            {
                // Unmarked means the child was not among the enumerated subdirectories, so it is
                // flagged missing and is not synced further.
                if (!child.IsMarked)
                {
                    child.IsMissingInFS = true;
                    continue;
                }

                // A child is synced again only when UpdateTree is set and it carries the
                // loaded-children property; without that flag no recursion happens.
                if (mParams.SyncOptions.HasFlag(Model.RepositorySyncOptions.UpdateTree)
                    && child.Repository.ExternalProperties.Contains("AreChildrenLoadedExternalProperty"))
                {
                    reposToSynch.Add(child.Repository);
                }
            }

            // The proxy's changes are written back before any child sync starts.
            repoProxy.UpdateRepositoryBranch();

            foreach (var child in reposToSynch)
            {
                SynchChildRepository(child);
            }
        }
    }

    internal class SynchRepositoryWithFSActionParams
    {
        public IRepository Repository
        {
            get;
            private set;
        }
        public RepositorySyncOptions SyncOptions
        {
            get;
            private set;
        }

        public SynchRepositoryWithFSActionParams(IRepository repository, RepositorySyncOptions syncOptions)
        {
            Repository = repository;
            SyncOptions = syncOptions;
        }
    }
}
