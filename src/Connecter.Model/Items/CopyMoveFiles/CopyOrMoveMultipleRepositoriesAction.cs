/*
 * Copies or moves a batch of repositories under one new parent path, as set by the given params.
 * It first settles whether catalogued data should go along, asking the user only when the options
 * allow it, and a cancelled question stops the whole action. It then creates a loading dialog and
 * processes the repositories one after another through the repositories manager. Each failure is
 * counted, whether reported as unsuccessful or thrown, and a single error message follows if any
 * failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.CopyMoveFiles
{
    internal class CopyOrMoveMultipleRepositoriesAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;
        /// <summary>
        /// Passed to ShowDialogWithDelayAsync, so the loading dialog is scheduled to appear 0.7
        /// seconds after the batch starts.
        /// </summary>
        private readonly TimeSpan LoadingDialogDelay = TimeSpan.FromSeconds(0.7);

        private readonly CopyOrMoveMultipleRepositoriesActionParams mParams;

        public CopyOrMoveMultipleRepositoriesAction(IMessageDialog messageDialog,
            IRepositoriesManager repositoriesManager,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            CopyOrMoveMultipleRepositoriesActionParams prms)
        {
            mMessageDialog = messageDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogService = loadingDialogPresenterService;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Null here means the user cancelled, so nothing has been copied or moved and no
            // dialog has been created yet.
            var copyCataloguedItemsData = await ShouldCopyCataloguedItemsDataAsync()
                .ConfigureAwait(false);
            if (copyCataloguedItemsData == null)
                return;

            ILoadingDialog loadingDialog = await CreateLoadingDialogAsync()
                .ConfigureAwait(false);

            try
            {
                var dtsk = loadingDialog.ShowDialogWithDelayAsync(LoadingDialogDelay);
                int failedGroupItems = 0;

                // Repositories are handled strictly in sequence, and one failure does not stop the
                // rest: with 4 repositories where the second throws, the other three are still
                // processed and the count ends at 1.
                foreach (var repository in mParams.Repositories)
                {
                    try
                    {
                        var res = await CopyMoveRepositoryAsync(repository, copyCataloguedItemsData.Value)
                            .ConfigureAwait(false);
                        if (!res)
                        {
                            failedGroupItems++;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A thrown exception counts the same as an unsuccessful result, so the
                        // user sees one combined message rather than the exception.
                        failedGroupItems++;
                        Log.Error(exception, "Error whle copy/move folder");
                    }
                }

                await loadingDialog.StopLoadingAsync()
                    .ConfigureAwait(false);

                if (failedGroupItems > 0)
                    await NotifyUserForFailedOperationsAsync(failedGroupItems)
                        .ConfigureAwait(false);
            }
            finally
            {
                // Runs on every exit from the try block, including when the failure notification
                // throws. Here the call is not awaited.
                loadingDialog.StopLoadingAsync();
            }
        }

        async Task<bool> CopyMoveRepositoryAsync(
            IRepository repository,
            bool copyCataloguedItemsData)
        {
            bool itemWasCopiedMoved;
            // Any action other than Move takes the copy branch. The catalogued-data flag and the
            // conflict strategy from the options are used only by copying.
            if (mParams.Options.Action == CopyMoveAction.Move)
            {
                var moveResult = await mRepositoriesManager.MoveRepositoryInFSAsync(
                    repository, mParams.NewParentRepositoryPath)
                    .ConfigureAwait(false);
                itemWasCopiedMoved = moveResult.IsSuccessful;
            }
            else
            {
                var copyResult = await mRepositoriesManager.CopyRepositoryInFSAsync(repository,
                    mParams.NewParentRepositoryPath,
                    new CopyRepositoryOptions(copyCataloguedItemsData,
                        mParams.Options.ConflictingRepositoryResolveStrategy)).ConfigureAwait(false);
                itemWasCopiedMoved = copyResult.IsSuccessful;
            }
            return itemWasCopiedMoved;
        }

        async Task<ILoadingDialog> CreateLoadingDialogAsync()
        {
            // The message is built from the action and the full repository list, so it describes
            // the whole batch.
            var loadingMessage = LoadingMessages.GetCopyMoveRepositoriesLoadingMessage(
                mParams.Options.Action, mParams.Repositories);

            ILoadingDialog loadingDialog = await mLoadingDialogService
                .CreateLoadingDialogAsync(loadingMessage, false)
                .ConfigureAwait(false);
            return loadingDialog;
        }

        async Task<bool?> ShouldCopyCataloguedItemsDataAsync()
        {
            bool? copyCataloguedItemsData = mParams.Options.CopyCataloguedData;
            // The user is asked only when the option is false and asking is enabled. A true option
            // is used directly, and the result can be null only after a cancelled question.
            if (copyCataloguedItemsData == false && mParams.Options.AskUserToCopyCataloguedData)
            {
                copyCataloguedItemsData = await AskUserToCopyCataloguedDataForRepositoriesAsync()
                    .ConfigureAwait(false);
            }
            return copyCataloguedItemsData;
        }

        async Task<bool?> AskUserToCopyCataloguedDataForRepositoriesAsync()
        {
            var dialogResult = await mMessageDialog.ShowQuestionAsync(
                "Copy workspace data (previews, description, tags)?",
                showCancel: true, cancelButtonCaption: "Cancel").ConfigureAwait(false);
            // Cancel gives null, which ends the action before any folder is copied or moved; any
            // other answer than Yes means no catalogue data is copied.
            return dialogResult == MessageDialogResult.Cancel ? (bool?)null : dialogResult == MessageDialogResult.Yes;
        }

        async Task NotifyUserForFailedOperationsAsync(int failedOperationsCount)
        {
            string msg;
            // A message for all folders is chosen when every repository failed. For example, 3
            // failures out of 3 gives "these folders", while 1 out of 3 gives "some folders". The
            // Repositories sequence is enumerated again for this count.
            if (failedOperationsCount == mParams.Repositories.Count())
            {
                msg = mParams.Options.Action == CopyMoveAction.Copy ?
                    "Copying these folders failed" : "Moving these folders failed";

            }
            else
            {
                msg = mParams.Options.Action == CopyMoveAction.Copy ?
                    "Copying some folders failed" : "Moving some folders failed";
            }
            await mMessageDialog.ShowErrorAsync(msg)
                .ConfigureAwait(false);
        }
    }
}
