/*
 * Copies or moves one repository folder to a new parent path, following the options in the params
 * object. ExecuteAsync can first ask for confirmation, then CopyMoveRepositoryAsync works out
 * whether catalogued data should be copied, shows a delayed loading dialog and calls the
 * repositories manager's move or copy. A failed result becomes a user message stored in
 * mErrorMessage, which is shown after the loading dialog is stopped. Any exception along the way
 * is logged and reported with a generic move or copy error.
 */
using System;
using System.Threading.Tasks;
using Connecter.Common;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.CopyMoveFiles
{
    /// <summary>
    /// One instance holds the params for a single operation, and its error message field is the
    /// state shared between the move or copy step and the final error display.
    /// </summary>
    class CopyOrMoveRepositoryToNewParentAction
    {
        #region Fields -----------------------------------------------------------------------------

        /// <summary>
        /// The 0.7 second delay handed to the loading dialog's ShowDialogWithDelayAsync.
        /// </summary>
        private readonly TimeSpan LoadingDialogDelay = TimeSpan.FromSeconds(0.7);

        private readonly IMessageDialog mMessageDialog;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;
        private readonly CopyOrMoveFolderToNewParentActionParams mParams;

        /// <summary>
        /// Stays null unless MoveRepositoryAsync or CopyRepositoryAsync gets a failed result, and
        /// CopyMoveRepositoryAsync shows it only when it is not null or empty.
        /// </summary>
        private string mErrorMessage;

        #endregion

        #region Construction -----------------------------------------------------------------------

        public CopyOrMoveRepositoryToNewParentAction(IMessageDialog messageDialog, IRepositoriesManager repositoriesManager, ILoadingDialogPresenterService loadingDialogPresenterService, CopyOrMoveFolderToNewParentActionParams prms)
        {
            mMessageDialog = messageDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogService = loadingDialogPresenterService;
            mParams = prms;
        }

        #endregion

        #region Actions ----------------------------------------------------------------------------

        /// <summary>
        /// When confirmation is required, only a Yes answer continues, and No or Cancel both return
        /// without doing anything. Exceptions from the dialogs or the manager are caught here and
        /// logged, and the message shown depends on whether the action is Move or Copy.
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                if (mParams.Options.AskUserForConfirmation)
                {
                    if (!await AskUserForConfirmationAsync().ConfigureAwait(continueOnCapturedContext: false)) return;
                }

                await CopyMoveRepositoryAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while moving folder");
                mMessageDialog.ShowErrorAsync(mParams.Options.Action == CopyMoveAction.Move ? "Could not move folder.\nSomething went very wrong ..." : "Could not copy folder.\nSomething went very wrong ...");
            }
        }
        
        /// <summary>
        /// Starts from the configured CopyCataloguedData value and asks the user only when three
        /// things hold: the action is Copy, the value is false and AskUserToCopyCataloguedData is
        /// set. For example, a Move returns the configured value untouched. A Copy with false and
        /// asking enabled returns true for Yes, false for No and null for Cancel.
        /// </summary>
        private async Task<bool?> ShouldCopyItemsDataAsync()
        {
            bool? copyCataloguedData = mParams.Options.CopyCataloguedData;

            if (mParams.Options.Action == CopyMoveAction.Copy && copyCataloguedData == false && mParams.Options.AskUserToCopyCataloguedData)
            {
                copyCataloguedData = await AskUserToCopyCataloguedDataForRepositoriesAsync().ConfigureAwait(continueOnCapturedContext: false);
            }

            return copyCataloguedData;
        }
        
        /// <summary>
        /// The dialog also offers Cancel, but any answer other than Yes counts as declining.
        /// </summary>
        private async Task<bool> AskUserForConfirmationAsync()
        {
            var message = mParams.Options.Action == CopyMoveAction.Copy ? "Copy folder?" : "Move folder?";

            var result = await mMessageDialog.ShowQuestionAsync(message: message, yesButtonCaption: "Yes", noButtonCaption: "No", showCancel: true, cancelButtonCaption: "Cancel").ConfigureAwait(continueOnCapturedContext: false);
            return result == MessageDialogResult.Yes;
        }

        private async Task<bool?> AskUserToCopyCataloguedDataForRepositoriesAsync()
        {
            var result = await mMessageDialog.ShowQuestionAsync(message: "Copy workspace data (previews, description, tags)?", yesButtonCaption: "Yes", noButtonCaption: "No", showCancel: true, cancelButtonCaption: "Cancel").ConfigureAwait(continueOnCapturedContext: false);
            // Cancel gives null, which ends the action before anything is copied.
            return result == MessageDialogResult.Cancel ? (bool?)null : result == MessageDialogResult.Yes;
        }
        
        private async Task CopyMoveRepositoryAsync()
        {
            var copyItemData = await ShouldCopyItemsDataAsync().ConfigureAwait(continueOnCapturedContext: false);
            // Null means the user cancelled the catalogued-data question, so the action stops
            // before the loading dialog is created.
            if (copyItemData == null) return;

            var dialog = await mLoadingDialogService.CreateLoadingDialogAsync(LoadingMessages.GetCopyMoveRepositoriesLoadingMessage(mParams.Options.Action, new[] { mParams.Repository })).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // The show call is not awaited, so the move or copy starts right away while the
                // dialog waits out its delay.
                dialog.ShowDialogWithDelayAsync(LoadingDialogDelay);

                if (mParams.Options.Action == CopyMoveAction.Move)
                {
                    await MoveRepositoryAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    // copyItemData cannot be null here because of the early return above, so Value
                    // can be read.
                    await CopyRepositoryAsync(copyItemData: copyItemData.Value).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                // This sits in finally so the loading dialog is told to stop even when the move or
                // copy throws, and the exception then reaches ExecuteAsync.
                dialog.StopLoadingAsync();
            }

            // The error appears only after the loading dialog has been told to stop, and only if a
            // failed result filled mErrorMessage.
            if (mErrorMessage.IsNotNullOrEmpty())
            {
                await mMessageDialog.ShowErrorAsync(mErrorMessage).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private async Task MoveRepositoryAsync()
        {
            var result = await mRepositoriesManager.MoveRepositoryInFSAsync(repository: mParams.Repository, newParentPath: mParams.NewParentRepositoryPath).ConfigureAwait(continueOnCapturedContext: false);

            if (result.HasFailed)
            {
                mErrorMessage = GetErrorMessage(result);
            }
        }
        
        private async Task CopyRepositoryAsync(bool copyItemData)
        {
            // Combines the resolved catalogued-data choice with the conflict strategy from the
            // params, while the move call passes neither.
            var options = new CopyRepositoryOptions(copyCataloguedData: copyItemData, conflictingRepositoryResolveStrategy: mParams.Options.ConflictingRepositoryResolveStrategy);
            var result = await mRepositoriesManager.CopyRepositoryInFSAsync(repository: mParams.Repository, newParentPath: mParams.NewParentRepositoryPath, options: options).ConfigureAwait(continueOnCapturedContext: false);

            if (result.HasFailed)
            {
                mErrorMessage = GetErrorMessage(result);
            }
        }

        #endregion

        #region Methods ----------------------------------------------------------------------------
        
        /// <summary>
        /// Maps a failed move status to a user message, and any status not listed gets the generic
        /// text. The two path-related statuses build their text from the old and new repository
        /// paths.
        /// </summary>
        private string GetErrorMessage(MoveRepositoryInFsResult result)
        {
            switch (result.Status)
            {
                case MoveRepositoryInFsStatus.CannotMoveRootRepository:
                    return "Cannot move root repositories";

                case MoveRepositoryInFsStatus.RepositoryPathIsNotContained:
                    return ErrorMessages.RepositoryPathIsNotContained(result.RepositoryPath, result.NewRepositoryPath);

                case MoveRepositoryInFsStatus.FolderWithSameNameAlreadyExists:
                    return "A folder with the same name already exists in this location";

                case MoveRepositoryInFsStatus.NewRepositoryContainsCtaloguedItems:
                    return ErrorMessages.NewRepositoryContainsCataloguedItems(result.RepositoryPath, result.NewRepositoryPath);
                
                case MoveRepositoryInFsStatus.DestinationRepositoryIsSubfolderOfSourceRepository:
                    return "The destination folder is a subfolder of the source folder";

                default:
                    return "Sorry... something went wrong";
            }
        }

        /// <summary>
        /// Mirrors the move mapping but has no root-repository case, and any status not listed gets
        /// the generic text.
        /// </summary>
        private string GetErrorMessage(CopyRepositoryInFsResult result)
        {
            switch (result.Status)
            {
                case CopyRepositoryInFsStatus.RepositoryPathIsNotContained:
                    return ErrorMessages.RepositoryPathIsNotContained(result.RepositoryPath, result.NewRepositoryPath);
                
                case CopyRepositoryInFsStatus.FolderWithSameNameAlreadyExists:
                    return "A folder with the same name already exists in this location";

                case CopyRepositoryInFsStatus.NewRepositoryContainsCtaloguedItems:
                    return ErrorMessages.NewRepositoryContainsCataloguedItems(result.RepositoryPath, result.NewRepositoryPath);
                    
                case CopyRepositoryInFsStatus.DestinationRepositoryIsSubfolderOfSourceRepository:
                    return "The destination folder is a subfolder of the source folder";

                default:
                    return "Sorry... something went wrong";
            }
        }
        
        #endregion
    }
}
