/*
 * Copies or moves one or more repositories under a new parent repository path by handing the work
 * to a single-repository or multi-repository action. ExecuteAsync branches on how many paths were
 * requested. One path is resolved and passed straight to the single-repository action. Several
 * paths are first filtered by checking their destination child path; the remaining repositories go
 * to the single action if one is left, or to the multiple action if more. The services and
 * parameters given to the constructor are forwarded unchanged to whichever action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.IO;


namespace Connecter.Model.Items.CopyMoveFiles
{
    class CopyOrMoveRepositoriesToNewParentAction
    {

        // State

        private readonly IMessageDialog mMessageDialog;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;
        private readonly CopyOrMoveFoldersToNewParentActionParams mParams;




        /// <summary>
        /// Stores the collaborators without null checks, so a null argument only fails later inside
        /// a delegated action.
        /// </summary>
        public CopyOrMoveRepositoriesToNewParentAction(
            IMessageDialog messageDialog,
            IRepositoriesManager repositoriesManager,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            CopyOrMoveFoldersToNewParentActionParams prms)
        {
            mMessageDialog = messageDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogService = loadingDialogPresenterService;
            mParams = prms;
        }





        // Instance API

        public async Task ExecuteAsync()
        {
            // Count() enumerates RepositoryPaths; zero paths fall into the multiple branch, where
            // the filtered list is empty and nothing is done.
            if (mParams.RepositoryPaths.Count() == 1)
            {
                await CopyMoveSingleRepositoryAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                await CopyMoveMultipleRepositoriesAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }





        // Implementation

        private async Task CopyMoveSingleRepositoryAsync()
        {
            // Unlike the multi-path branch, no destination check or exception handling happens
            // here, so a failure from GetRepositoryAsync propagates to the caller.
            var wardrobePath = mParams.RepositoryPaths.First();
            var repository = await mRepositoriesManager.GetRepositoryAsync(wardrobePath).ConfigureAwait(continueOnCapturedContext: false);
            await CopyOrMoveRepositoryAsync(repository).ConfigureAwait(continueOnCapturedContext: false);
        }




        private async Task CopyMoveMultipleRepositoriesAsync()
        {
            var repositories = await GetRepositoriesToCopyMoveAsync().ConfigureAwait(continueOnCapturedContext: false);
            // One survivor still uses the single-repository action; for example, three requested
            // paths where two fail the destination check leave one. Zero survivors do nothing.
            if (repositories.Count == 1)
            {
                await CopyOrMoveRepositoryAsync(repositories.First()).ConfigureAwait(continueOnCapturedContext: false);
            }
            else if (repositories.Count > 1)
            {
                await CopyOrMoveMultipleRepositoriesAsync(repositories).ConfigureAwait(continueOnCapturedContext: false);
            }              
        }




        private async Task CopyOrMoveRepositoryAsync(IRepository repository)
        {
            // Combines the one repository with the shared destination parent and options.
            var copyMoveFolderParams = new CopyOrMoveFolderToNewParentActionParams(
                repository,
                mParams.NewParentRepositoryPath,
                mParams.Options
            );

            var copyOrMoveRepositoryAction = new CopyOrMoveRepositoryToNewParentAction(
                mMessageDialog,
                mRepositoriesManager,
                mLoadingDialogService,
                copyMoveFolderParams
            );

            await copyOrMoveRepositoryAction.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
        }




        private async Task CopyOrMoveMultipleRepositoriesAsync(IEnumerable<IRepository> repositories)
        {
            var actionParams = new CopyOrMoveMultipleRepositoriesActionParams(
                mParams.NewParentRepositoryPath,
                mParams.Options,
                repositories
            );

            var action = new CopyOrMoveMultipleRepositoriesAction(
                mMessageDialog,
                mRepositoriesManager,
                mLoadingDialogService,
                actionParams
            );

            await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
        }




        private async Task<IReadOnlyList<IRepository>> GetRepositoriesToCopyMoveAsync()
        {
            var repositories = new List<IRepository>();

            foreach (var path in mParams.RepositoryPaths)
            {
                try
                {
                    // The destination is the new parent's child named after the source path's
                    // Name; for example, source A under new parent P is checked at P/A.
                    var newPath = mParams.NewParentRepositoryPath.GetChildDirectoryPath(path.Name);
                    var pathInfo = await mRepositoriesManager.GetPathInfoAsync(newPath).ConfigureAwait(continueOnCapturedContext: false);
                    // A path is kept only when the destination is contained, absent from the file
                    // system and free of catalogued items; otherwise it is silently dropped.
                    if ((pathInfo.IsContained == true) &&
                        (pathInfo.ExistsInFS == false) &&
                        (pathInfo.ContainsCataloguedItems == false))
                    {
                        var repository = await mRepositoriesManager.GetRepositoryAsync(path).ConfigureAwait(continueOnCapturedContext: false);
                        repositories.Add(repository);
                    }
                }
                catch (Exception e)
                {
                    // An exception for one path is logged and that path is skipped, so the
                    // remaining paths are still processed.
                    Log.Error(e, "Error while getting repository for path {0}", path);
                }
            }

            // Repositories keep the order of RepositoryPaths.
            return repositories;
        }

    }
}
