/*
 * Runs the add-new-version command for a selection of items. It first refuses to proceed if any
 * item still has running or pending version-control actions. It then checks each item's local
 * content status and, if any item qualifies, opens the add-new-version dialog with the qualifying
 * items. ExecuteAsync drives the verification and then AddNewVersionAsync, which calls
 * ProcessAssetsAsync; that method takes a single-item path or a multi-item path. In Normal mode a
 * cancellable loading dialog covers the content check, and its cancel button fires the same token
 * the status queries receive, so cancelling ends with nothing added instead of an error.
 */
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class AddNewVersionCommandAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
        private readonly IAddNewVersionDialogPresenterService mAddNewVersionDialogPresenterService;
        /// <summary>
        /// Supplies the selected items and the mode; Items is enumerated several times
        /// (running-action check, count, first element, status queries).
        /// </summary>
        private readonly AddNewVersionCommandActionParams mParams;

        /// <summary>
        /// Normal is the only mode compared here; any other mode skips the loading dialog and the
        /// multi-item warnings and question.
        /// </summary>
        private AddNewVersionCommandActionMode Mode
        {
            get
            {
                return mParams.Mode;
            }
        }

        public AddNewVersionCommandAction(IMessageDialog messageDialog, IVersionControlSystem versionControlSystem, IPopupNotificationsQueue popupNotificationsQueue, ILoadingDialogPresenterService loadingDialogPresenterService, IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService, AddNewVersionCommandActionParams prms)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            mAddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
            mParams = prms;
        }

        #region Execute

        /// <summary>
        /// Cancellation is swallowed silently, while any other exception from the checks or dialogs
        /// is logged on a background task and reported through a generic popup instead of reaching
        /// the caller.
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                bool verificationStatusOk = await VerifyNoRunningActionsAreAvailableAsync().ConfigureAwait(continueOnCapturedContext: false);
                if (!verificationStatusOk) return;

                // Content check
                await AddNewVersionAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                // Intentionally ignored
            }
            catch (Exception ex)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    Log.Error(ex, "Error while removing from version control");
                });
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        #region Process
        /// <summary>
        /// Stops at the first item with running or pending actions, shows one warning and returns
        /// false; an empty selection passes and returns true.
        /// </summary>
        private async Task<bool> VerifyNoRunningActionsAreAvailableAsync()
        {
            foreach (var item in mParams.Items)
            {
                if (await mVersionControlSystem.HasRunningOrPendingActionsForItemAsync(item).ConfigureAwait(continueOnCapturedContext: false))
                {
                    await mMessageDialog.ShowWarnAsync("There is ongoing process(es) related to the current selection that must be finalized first.\nCheck \"Sync Queue\" for details.", "Got it").ConfigureAwait(continueOnCapturedContext: false);

                    return false;
                }
            }
            return true;
        }

        private async Task AddNewVersionAsync()
        {
            // The source is handed to the loading dialog so its cancel button can cancel the
            // status queries below; outside Normal mode nothing holds it, so the token is never
            // cancelled.
            CancellationTokenSource linkCancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = linkCancellationTokenSource.Token;

            ILoadingDialog loadingDialog = null;
            IEnumerable<IBaseItem> processableItems;
            if (Mode == AddNewVersionCommandActionMode.Normal)
            {
                loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogWithCancelButtonAsync("Verifying content...", linkCancellationTokenSource).ConfigureAwait(continueOnCapturedContext: false);
            }
            processableItems = null;

            try
            {
                processableItems = await ProcessAssetsAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to an empty result, so no dialog opens; other exceptions still
                // propagate to ExecuteAsync after the finally block stops the loading dialog.
                processableItems = Enumerable.Empty<IBaseItem>();
            }
            finally
            {
                if (loadingDialog != null)
                {
                    loadingDialog.StopLoadingAsync();
                }
            }

            // A rejected single item, a declined multi-item question and a cancelled check all
            // arrive here as empty, and no dialog is shown.
            if (processableItems.Any())
            {
                await mAddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(processableItems, AddNewVersionDialogNavigationOptions.None).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private async Task<IEnumerable<IBaseItem>> ProcessAssetsAsync(CancellationToken cancellationToken)
        {
            var addableItems = Enumerable.Empty<IBaseItem>();
            // Exactly one item takes the single path, whose warnings appear in every mode; zero or
            // several items take the multi path, so an empty selection in Normal mode ends with
            // the "already versioned" warning.
            if (mParams.Items.Count() == 1)
            {
                var addable = await HandleSingleItemAsync(mParams.Items.First(), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (addable)
                {
                    addableItems = mParams.Items;
                }
            }
            else
            {
                addableItems = await HandleMultipleItemsAsync(mParams.Items, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            return addableItems;
        }

        /// <summary>
        /// Only ContentModified and NotVersioned are addable; already-versioned and missing content
        /// each get an explanatory warning, and any other status is rejected without a message.
        /// </summary>
        private async Task<bool> HandleSingleItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            bool addable;
            FileContentStatusResult contentStatus = await mVersionControlSystem.GetFileContentStatusForItemAsync(item, Connecter.Model.Items.GetFileContentStatusOptions.None, cancellation).ConfigureAwait(continueOnCapturedContext: false);
            switch (contentStatus.Status)
            {
                case FileContentStatus.ContentModified:
                case FileContentStatus.NotVersioned:
                    addable = true;
                    break;
                case FileContentStatus.LatestVersion:
                case FileContentStatus.OlderVersion:
                {
                    await mMessageDialog.ShowWarnAsync("The local content is already versioned. You can't add it as a new version.", "Got it").ConfigureAwait(continueOnCapturedContext: false);
                    addable = false;
                    break;
                }
                case FileContentStatus.MissingContent:
                {
                    await mMessageDialog.ShowWarnAsync("The local content is missing. You can't add it as a new version.", "OK").ConfigureAwait(continueOnCapturedContext: false);
                    addable = false;
                    break;
                }
                default:
                {
                    addable = false;
                    break;
                }
            }

            return addable;
        }

        /// <summary>
        /// Example: three items of which two are modified gives counts 2 and 3, so the user is
        /// asked; answering No empties the list, and any other answer keeps the two modified items.
        /// If all three are modified, no question is asked. Outside Normal mode the filtered list
        /// is returned as is, with no warning even when it is empty.
        /// </summary>
        private async Task<IEnumerable<IBaseItem>> HandleMultipleItemsAsync(IEnumerable<IBaseItem> items, CancellationToken cancellation)
        {
            IEnumerable<IBaseItem> addableItems = await GetModifiedAssetsAsync(items, cancellation).ConfigureAwait(continueOnCapturedContext: false);
            if (this.Mode == AddNewVersionCommandActionMode.Normal)
            {
                if (addableItems.Count() == 0)
                {
                    await mMessageDialog.ShowWarnAsync("The local content is already versioned. You can't add it as a new version.", "Got it").ConfigureAwait(continueOnCapturedContext: false);
                    addableItems = Enumerable.Empty<IBaseItem>();
                }
                else if (addableItems.Count() != items.Count())
                {
                    var userChoice = await mMessageDialog.ShowQuestionWithWarningAsync("Some of the assets have no changes in the content and no new version will be added to them.", "Got it", "Cancel").ConfigureAwait(continueOnCapturedContext: false);
                    if (userChoice == MessageDialogResult.No)
                    {
                        addableItems = Enumerable.Empty<IBaseItem>();
                    }
                }
            }

            return addableItems;
        }

        /// <summary>
        /// Queries the items one after another in their order, keeping those that are
        /// ContentModified or NotVersioned and dropping every other status without a message; the
        /// token is passed to each query.
        /// </summary>
        private async Task<IEnumerable<IBaseItem>> GetModifiedAssetsAsync(IEnumerable<IBaseItem> items, CancellationToken cancellation)
        {
            var addableItems = new List<IBaseItem>();
            foreach (IBaseItem item in items)
            {
                var contentStatus = await mVersionControlSystem.GetFileContentStatusForItemAsync(item, Connecter.Model.Items.GetFileContentStatusOptions.None, cancellation).ConfigureAwait(continueOnCapturedContext: false);
                switch (contentStatus.Status)
                {
                    case FileContentStatus.ContentModified:
                    case FileContentStatus.NotVersioned:
                        addableItems.Add(item);
                        break;
                }
            }

            return addableItems;
        }
        #endregion
        #endregion
    }
}
