/*
 * Exposes the repository operations (adding root repositories, relocating one, removing some,
 * deleting some from disk) as async calls. Each call builds a new action object from the injected
 * collaborators plus a params object holding the call's arguments, then awaits that action's
 * ExecuteAsync. The service keeps no state of its own beyond those collaborators, so calls share
 * nothing except the objects injected at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories.ApplicationServices;
using Connecter.Services;
using System.ComponentModel.Composition;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Shared creation means MEF gives every importer of IRepositoriesApplicationService the same
    /// instance within a container.
    /// </summary>
    [Export(typeof(IRepositoriesApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RepositoriesApplicationService : IRepositoriesApplicationService
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        /// <summary>
        /// MEF supplies each parameter from its exports when it creates the shared instance; they
        /// are stored as given.
        /// </summary>
        [ImportingConstructor]
        public RepositoriesApplicationService(
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IPermissionsManager permissionsManager,
            IRepositoriesManager repositoriesManager,
            IFolderBrowserDialog folderBrowserDialog,
            ILoadingDialogPresenterService loadingDialogPresenter)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mPermissionsManager = permissionsManager;
            mRepositoriesManager = repositoriesManager;
            mFolderBrowserDialog = folderBrowserDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
        }

        /// <summary>
        /// Relocation is offered only when the repository is missing on the file system or is a
        /// user root; any other repository yields false.
        /// </summary>
        public bool CanRelocateRepository(IRepository repository)
        {
            return repository.IsMissingInFS || repository.IsUserRoot;
        }

		public async Task AddRootRepositoriesAsync(IEnumerable<DirectoryPath> repositoryPaths)
		{
			var action = new AddRootRepositoriesAction(
				mMessageDialog, mMessageMediator,
				mRepositoriesManager,
				new AddRootRepositoriesActionParams(repositoryPaths));

			// ConfigureAwait(false) lets the remainder run off the caller's synchronization
			// context; nothing follows the await here.
			await action.ExecuteAsync().ConfigureAwait(false);
		}
       
        public async Task RelocateRepositoryAsync(IRepository repository, IActionProgress<IRepository> progress)
        {
            // Relocation is the only action given the folder browser and the loading dialog
            // presenter.
            var action = new ApplicationServices.RelocateRepositoryAction(
                mMessageDialog, mMessageMediator, mPermissionsManager,
                mRepositoriesManager,
                mFolderBrowserDialog, mLoadingDialogPresenter,
                new ApplicationServices.RelocateRepositoryActionParams(repository, progress));

			await action.ExecuteAsync().ConfigureAwait(false);
        }

		public async Task RemoveRepositoriesAsync(IEnumerable<IRepository> repositories, IActionProgress<IRepository> progress)
		{
			var action = new RemoveRepositoriesAction(
                mMessageDialog, 
				mPermissionsManager,
				mRepositoriesManager,
				new RemoveRepositoriesActionParams(repositories, progress));

			await action.ExecuteAsync().ConfigureAwait(false);
        }

		public async Task DeleteRepositoriesFromFSAsync(IEnumerable<IRepository> repositories, bool moveToRecycleBin, IActionProgress<IRepository> progress)
		{
			// The params constructor takes moveToRecycleBin first, ahead of the repositories,
			// unlike this method's own parameter order.
			var action = new DeleteRepositoriesFromFSAction(
				mMessageDialog,
				mPermissionsManager,
				mRepositoriesManager,
				new DeleteRepositoriesFromFSActionParams(moveToRecycleBin, repositories, progress));

			await action.ExecuteAsync().ConfigureAwait(false);
		}
    }
}
