/*
 * Exports a shared IRepositoriesManager that forwards all its collaborators to
 * RepositoriesManagerBase and overrides two hooks. Only non-cloud paths that DirectoryUtils treats
 * as directories are supported, and repository paths are kept exactly as given.
 */
using System.ComponentModel.Composition;
using sybelio;
using sybelio.IO;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Repositories;

namespace Connecter.Personal.Repositories
{
    [Export(typeof(IRepositoriesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RepositoriesManager : RepositoriesManagerBase
    {
        /// <summary>
        /// MEF supplies each dependency through this constructor, and every one is forwarded
        /// unchanged to the base.
        /// </summary>
        [ImportingConstructor]
        public RepositoriesManager(IItemsCache itemsCache, IFileSystem fileSystem, ITagFactory tagFactory, IItemsFactory itemsFactory, ISettingsManager settingsManager, ICurrentStateService stateService, IRepositoriesTree repositoriesTree, IWorkspaceServiceProvider workspaceServiceProvider, ITransactionManager transactionManager, ICataloguedItemsContainer cataloguedItemsContainer, IPermissionsManager permissionsManager, IRepositoryFactory repositoryFactory, IConcurrencyManager concurrencyManager)
            : base(itemsCache, fileSystem, tagFactory, itemsFactory, settingsManager, stateService, repositoriesTree, workspaceServiceProvider, transactionManager, cataloguedItemsContainer, permissionsManager, repositoryFactory, concurrencyManager)
        {
        }

        public override bool IsPathSupported(string fullPath, bool forCloudFolder)
        {
            // Cloud-folder requests are refused before any file-system check. Otherwise, support
            // depends solely on DirectoryUtils.IsDirectory for the path.
            if (forCloudFolder)
                return false;
            else
                return DirectoryUtils.IsDirectory(fullPath);
        }

        protected override DirectoryPath ProcessRepositoryPath(DirectoryPath path, bool forCloudFolder)
        {
            // There is no normalisation, so the base receives the same path whether or not it
            // targets a cloud folder.
            return path;
        }
    }
}
