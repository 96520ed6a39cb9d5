/*
 * Turns copy and move requests into action objects and runs them, as one shared instance exported
 * through MEF. The path-based overload resolves each file path to an item through the items
 * manager, then hands the collected items to the item-based overload. That overload builds a
 * files-to-repository action from the injected services and the request, and returns whatever
 * items the action yields. The two repository methods follow the same pattern with repository
 * actions and return nothing. No state is kept between calls beyond the injected services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.Items.CopyMoveFiles
{
    [Export(typeof (ICopyMoveFilesApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyMoveFilesApplicationService : ICopyMoveFilesApplicationService
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;

        /// <summary>
        /// MEF calls this constructor and supplies all seven services; they are stored unchanged.
        /// </summary>
        [ImportingConstructor]
        public CopyMoveFilesApplicationService(IFileSystem fileSystem,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IRepositoriesManager repositoriesManager,
            IPopupNotificationsQueue popupNotificationsQueue, 
            ILoadingDialogPresenterService loadingDialogService, 
            IMultiButtonDialog multiButtonDialog)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mMultiButtonDialog = multiButtonDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogService = loadingDialogService;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public async Task<IEnumerable<IBaseItem>> CopyOrMoveItemsToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<FilePath> itemPaths, CopyMoveOptions options)
        {
            var allItems = new List<IBaseItem>();

            // Paths are resolved one at a time, each awaited before the next, so the item list
            // keeps the input order minus any failures.
            foreach (var itemPath in itemPaths)
            {
                try
                {
                    var item = await mItemsManager.GetItemForAsync(itemPath).ConfigureAwait(false);

                    allItems.Add(item);
                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and that path is dropped rather than aborting the
                    // batch: with three paths where one fails, two items go on; if all fail, an
                    // empty list is still passed on.
                    Log.Error(ex, "Error while getting item for path {0}", itemPath);
                }
            }

            // Delegates to the item-based overload, so both entry points share one execution path.
            return await CopyOrMoveItemsToRepositoryAsync(repositoryPath, allItems, options).ConfigureAwait(false);
        }

        public async Task<IEnumerable<IBaseItem>> CopyOrMoveItemsToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<IBaseItem> items, CopyMoveOptions options)
        {
            var actionParams = new CopyOrMoveFilesToRepositoryActionParams(repositoryPath, items, options);
            // A fresh action is built per call, so no per-operation state is shared between
            // concurrent requests.
            var action = new CopyOrMoveFilesToRepositoryAction(mFileSystem,
                mItemsManager, 
                mMessageDialog, 
                mPopupNotificationsQueue, 
                mLoadingDialogService,
                mMultiButtonDialog,
                actionParams);

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task CopyOrMoveRepositoryToNewParentAsync(DirectoryPath newParentRepositoryPath, IRepository repository, CopyMoveRepositoryOptions options)
        {
            var actionParams = new CopyOrMoveFolderToNewParentActionParams(repository, newParentRepositoryPath, options);
            var action = new CopyOrMoveRepositoryToNewParentAction(mMessageDialog,
                mRepositoriesManager,
                mLoadingDialogService,
                actionParams);

            // The action's completion is awaited, but no result is returned to the caller.
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task CopyOrMoveMultipleRepositoriesToNewParentAsync(DirectoryPath newParentRepositoryPath, IEnumerable<DirectoryPath> repositoryPaths, CopyMoveRepositoryOptions options)
        {
            // Repositories are passed here as directory paths, unlike the single-repository
            // method, which takes an IRepository.
            var actionParams = new CopyOrMoveFoldersToNewParentActionParams(newParentRepositoryPath, repositoryPaths, options);
            var action = new CopyOrMoveRepositoriesToNewParentAction(mMessageDialog,
                mRepositoriesManager,
                mLoadingDialogService,
                actionParams);

            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
