/*
 * Creates or reuses Repository nodes for directory paths and registers new ones in the
 * repositories tree. Both public entry points go through one core method. Under a single lock it
 * looks the path up in the tree, chooses between a root and a plain node, applies stored
 * attributes, caches a new node and stamps its file-system dates, so lookup and caching form one
 * step per call.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using sybelio.IO;

using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    [Export(typeof(IRepositoryFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RepositoryFactory : IRepositoryFactory
    {
        /// <summary>
        /// Guards the whole get-or-create sequence, so two calls through this factory cannot both
        /// miss the tree and cache separate nodes for the same path.
        /// </summary>
        private readonly object mRepositoryCreationLock;

        protected readonly IFileSystem mFileSystem;
        protected readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        protected readonly IRepositoriesTree mRepositoriesTree;

        [ImportingConstructor]
        public RepositoryFactory(IFileSystem fileSystem, IRepositoriesTree repositoriesTree,
            IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mRepositoryCreationLock = new object();

            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public Repository GetOrCreateRootRepository(DirectoryPath repositoryPath,
            bool isCloudFolder, RepositoryLoadOptions loadOptions)
        {
            return GetOrCreateRepositoryCore(repositoryPath, true, isCloudFolder, loadOptions);
        }

        public Repository GetOrCreateRepository(DirectoryPath repositoryPath, 
            RepositoryLoadOptions loadOptions)
        {
            // Plain requests pass isCloudFolder as false, so a path found among stored roots
            // becomes a root that is not a cloud folder.
            return GetOrCreateRepositoryCore(repositoryPath, false, false, loadOptions);
        }

        private Repository GetOrCreateRepositoryCore(DirectoryPath repositoryPath, 
            bool isUserRoot, bool isCloudFolder, RepositoryLoadOptions loadOptions)
        {
            lock (mRepositoryCreationLock)
            {
                var repository = mRepositoriesTree.TrGetRepository(repositoryPath) as Repository;

                bool alreadyExisted = repository != null;

                // A node not yet in the tree becomes a root if the workspace stores a root at this
                // path, even for a plain request, and it takes its path from the stored entity.
                // SkipkIsRootWorkspaceQuery skips this query.
                if (!alreadyExisted && !loadOptions.HasFlag(
                    RepositoryLoadOptions.SkipkIsRootWorkspaceQuery))
                {
                    var entity = mWorkspaceServiceProvider.StartWorkspaceQuery(qryCtx =>
                        qryCtx.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>()
                            .FindByPath(repositoryPath));

                    if (entity != null)
                    {
                        repository = Repository.CreateRoot(entity.GetDirectoryPath(), isCloudFolder);
                    }
                }

                // Otherwise the caller's request decides: a user-root request gives a root, and
                // any other request gives a plain node.
                if (repository == null)
                {
                    if (isUserRoot)
                    {
                        repository = Repository.CreateRoot(repositoryPath, isCloudFolder);
                    }
                    else
                    {
                        repository = Repository.Create(repositoryPath);
                    }
                }

                // Stored attributes, matched on the encoded full path, are applied to existing and
                // new nodes alike unless SkipAttributes is set.
                if (!loadOptions.HasFlag(RepositoryLoadOptions.SkipAttributes))
                {
                    var attributes = mWorkspaceServiceProvider.StartWorkspaceQuery(qryCtx =>
                        qryCtx.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>()
                            .Find(attr => attr.FullPathEnc == repository.DirectoryPath.FullPathEnc));

                    if (attributes.Any())
                    {
                        attributes.SetValues(repository);
                    }
                }

                // Only new nodes are cached, and an existing node can only be promoted to user
                // root here, never demoted.
                if (!alreadyExisted)
                {
                    mRepositoriesTree.CacheRepository(repository);
                }
                else
                {
                    if (isUserRoot)
                    {
                        repository.IsUserRoot = isUserRoot;
                    }
                }

                // Dates are read only for new nodes. A failure is logged and the node is still
                // returned, just without dates.
                if (!alreadyExisted)
                {
                    // date created
                    // date modified
                    try
                    {
                        IDirectoryInfo di = mFileSystem.GetDirectoryInfo(
                            repository.DirectoryPath.FullPath);
                        repository.DateCreated = di.CreationTime;
                        repository.DateModified = di.LastWriteTime;
                    }
                    catch (Exception e)
                    {
                        sybelio.Diagnostics.Log.Error(e,
                            "Error while getting date created and date modified");
                        // ignore because branch might not exist for users with updated data on
                        // model created by another user.
                    }
                }

                return repository;
            }
        }

    }
}
