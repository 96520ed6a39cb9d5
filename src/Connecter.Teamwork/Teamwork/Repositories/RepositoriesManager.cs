/*
 * Decides which folders may be used as repositories and turns local folder paths into network
 * paths, on top of the shared behaviour in RepositoriesManagerBase. Cloud folders are exempt from
 * the network-path rule: any existing directory is accepted for them and their paths pass through
 * unchanged. A local path is accepted only if it is already a network path or can be converted to
 * one. When a repository's folder path changes on disk, it either renames the repository or
 * resyncs the affected repositories with the file system.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using sybelio.IO;

namespace Connecter.Teamwork.Repositories
{
    /// <summary>
    /// MEF exports this as IRepositoriesManager, and the Shared creation policy gives one instance
    /// per composition container.
    /// </summary>
    [Export(typeof(IRepositoriesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RepositoriesManager : RepositoriesManagerBase
    {
        /********************************************************************************************************/
        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        public RepositoriesManager(IItemsCache itemsCache,
                                   IFileSystem fileSystem,
                                   ITagFactory tagFactory,
                                   IItemsFactory itemsFactory,
                                   ISettingsManager settingsManager,
                                   ICurrentStateService stateService,
                                   IRepositoriesTree repositoriesTree,
                                   IWorkspaceServiceProvider workspaceServiceProvider,
                                   ITransactionManager transactionManager,
                                   ICataloguedItemsContainer cataloguedItemsContainer,
                                   IPermissionsManager permissionsManager,
                                   IRepositoryFactory repositoryFactory,
                                   IConcurrencyManager concurrencyManager)
            : base(itemsCache,
                   fileSystem,
                   tagFactory,
                   itemsFactory,
                   settingsManager,
                   stateService,
                   repositoriesTree,
                   workspaceServiceProvider,
                   transactionManager,
                   cataloguedItemsContainer,
                   permissionsManager,
                   repositoryFactory,
                   concurrencyManager)
        {
        }

        public override bool IsPathSupported(string fullPath, bool forCloudFolder)
        {
            // A path that is not an existing directory is rejected before any network-path lookup
            // runs.
            if (!DirectoryUtils.IsDirectory(fullPath))
            {
                return false;
            }

            // For a local folder with no network mapping, this returns false unless forCloudFolder
            // is true.
            return forCloudFolder ||
                FileSystemNetworkPathService.IsNetworkPath(fullPath) ||
                FileSystemNetworkPathService.CanConvertToNetworkPath(fullPath);
        }

        public override Task ValidateRootRepositoryPathAsync
            (DirectoryPath path, bool forCloudFolder)
        {
            // The check runs on a thread-pool task, so the UserException reaches the caller
            // through the returned task rather than being thrown synchronously.
            return Task.Run(() => 
            {
                // Applies the same rule as IsPathSupported but does not check whether the
                // directory exists, and it reads IsNetworkPath from the DirectoryPath.
                if (!forCloudFolder && !path.IsNetworkPath &&
                    !FileSystemNetworkPathService.CanConvertToNetworkPath(path.FullPath))
                {
                    throw new UserException(
                        $"Error occured while adding folder \n{path}, \nconversion to network path failed. \n\nTry adding this folder by using its network path.");
                }
            });
        }

        /********************************************************************************************************/
        #endregion
        #region Protected Methods

        /// <summary>
        /// Convert local path to network path
        /// </summary>
        protected override DirectoryPath ProcessRepositoryPath
            (DirectoryPath path, bool forCloudFolder)
        {
            // Cloud folders keep their path as given, whether it is local or network.
            if (forCloudFolder)
            {
                return path;
            }

            if (path.IsNetworkPath)
                return path;

            // convert to network path
            string networkPath = null;
            // Here conversion failure throws InvalidOperationException with no user-facing
            // wording, unlike the UserException from ValidateRootRepositoryPathAsync.
            if (!FileSystemNetworkPathService.TryConvertToNeworkPath(path.FullPath, out networkPath))
                throw new InvalidOperationException("Conversion to network path failed");

            return networkPath.ToDirectoryPath();
        }

        /// <summary>
        /// Handle the sitaution when repository fullpath has changed in FS.
        /// Check if the new repository path is available in DB and act accordingly.
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <param name="newPath">New path of changed repository.</param>
        protected override async Task HandleRepositoryFullPathChangedInFSAsync(Repository repository, DirectoryPath newPath)
        {
            // An equal path means the repository's own record already points at the new location,
            // so only its displayed name needs updating.
            if (newPath == repository.DirectoryPath)
            {
                // update name of the repository
                using (var transaction = await mTransactionManager.StartTransationAsync(TransationType.RepositoriesTreeWrite).ConfigureAwait(false))
                {
                    // The name is taken from the last segment of the new path, and Commit is
                    // called inside the using block so it runs before the transaction is disposed.
                    repository.ChangeName(transaction, newPath.Name);
                    transaction.Commit();
                }
            }
            // else repository didnot exist previously, add it.
            else
            {
                // sync repository with FS
                SyncRepositoryWithFSAsync(repository, RepositorySyncOptions.Undefined);

                // sync the mapped repository in our DB if there is any
                var mappedRepository = mRepositoriesTree.TrGetRepository(newPath);
                // A repository is found here only if the tree already holds one at newPath. When
                // there is one, it is resynced as well, since its folder contents may now overlap
                // the moved repository.
                if (mappedRepository != null)
                {
                    SyncRepositoryWithFSAsync(mappedRepository, RepositorySyncOptions.Undefined);
                }

                // sync parent repository of the "repository".
                var parentRepository = repository.Parent;
                // A root repository has no parent, so there is nothing more to sync for it.
                if (parentRepository != null)
                {
                    SyncRepositoryWithFSAsync(parentRepository, RepositorySyncOptions.Undefined);
                }
            }
        }

        #endregion
    }
}
