/*
 * Reverts the selected items' file content to the latest version through the version control
 * service, but only when no item has running or pending sync actions. ExecuteAsync checks that
 * first, then collects the items whose content status is not the latest version and passes them to
 * a single revert call. In Normal mode a cancellable loading dialog covers the status queries and
 * the user is warned or asked when some items are already current. Silent mode shows neither of
 * those. Cancelling yields an empty selection, so nothing is reverted. Other exceptions are logged
 * and reported through a popup notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class UpdateToLatetsVersionCommandAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly Connecter.Model.Items.IVersionControlSystem mVersionControlSystem;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
        /// <summary>
        /// Supplies Items and Mode. Items is enumerated several times (Count, First, foreach), so
        /// it should yield the same items on each pass.
        /// </summary>
        private readonly UpdateToLatetsVersionCommandActionParams mParams;

        private UpdateToLatetsVersionCommandActionMode Mode => mParams.Mode;

        public UpdateToLatetsVersionCommandAction(IMessageDialog messageDialog, Connecter.Model.Items.IVersionControlSystem versionControlSystem, IPopupNotificationsQueue popupNotificationsQueue, ILoadingDialogPresenterService loadingDialogPresenterService, UpdateToLatetsVersionCommandActionParams prms)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            mParams = prms;
        }

        /// <summary>
        /// Never lets an exception escape to the caller. Cancellation is ignored silently, and any
        /// other failure becomes a log entry plus an unexpected-error popup.
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                var canContinue = await VerifyNoRunningActionsAreAvailableAsync().ConfigureAwait(false);

                if (canContinue)
                {
                    await UpdateToLatetsVersionAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // The exception is copied to a local for the lambda, and the log write runs on the
                // thread pool without being awaited, so the popup is queued without waiting for
                // logging.
                var ex = e;
                Task.Run(() => Log.Error(ex, "Error while updating to the latest version"));
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// Stops at the first item that has running or pending actions, after showing one warning.
        /// An empty Items sequence passes the check.
        /// </summary>
        private async Task<bool> VerifyNoRunningActionsAreAvailableAsync()
        {
            foreach (var item in mParams.Items)
            {
                var hasActions = await mVersionControlSystem.HasRunningOrPendingActionsForItemAsync(item).ConfigureAwait(false);

                if (hasActions)
                {
                    await mMessageDialog.ShowWarnAsync("There is ongoing process(es) related to the current selection that must be finalized first.\nCheck \"Sync Queue\" for details.", "Got it").ConfigureAwait(false);
                    return false;
                }
            }

            return true;
        }

        private async Task UpdateToLatetsVersionAsync()
        {
            // The source is handed to the loading dialog so its cancel button can cancel the
            // status queries. In Silent mode no dialog exists, so nothing here cancels the token.
            var cts = new CancellationTokenSource();
            var cancellationToken = cts.Token;
            ILoadingDialog ld = null;

            if (Mode == UpdateToLatetsVersionCommandActionMode.Normal)
            {
                ld = await mLoadingDialogPresenterService.ShowLoadingDialogWithCancelButtonAsync("Verifying content...", cts, false).ConfigureAwait(false);
            }

            IEnumerable<IBaseItem> assetsToRevert;

            try
            {
                assetsToRevert = await GetAssetsToUpdateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                assetsToRevert = Enumerable.Empty<IBaseItem>();
            }
            finally
            {
                // Closes the loading dialog whether gathering finished, was cancelled or threw.
                // Any warning or question from gathering is shown while it is still open.
                if (ld != null)
                {
                    ld.StopLoadingAsync();
                }
            }

            // Avoids calling the revert service when nothing was chosen or the user declined.
            if (assetsToRevert.Any())
            {
                await mVersionControlSystem.RevertFileContentToLatestVersionAsync(assetsToRevert).ConfigureAwait(false);
            }
        }

        private async Task<IEnumerable<IBaseItem>> GetAssetsToUpdateAsync(CancellationToken cancellationToken)
        {
            var assetsToRevert = Enumerable.Empty<IBaseItem>();

            // Exactly one item takes the single-item path, which asks its status and warns in both
            // modes. Zero items fall to the multiple-item path; in Normal mode that shows the
            // "already the latest version" warning and returns an empty result.
            if (mParams.Items.Count() == 1)
            {
                var added = await HandleSingleItemAsync(mParams.Items.First(), cancellationToken).ConfigureAwait(false);
                if (added)
                {
                    // Reuses the whole Items sequence, which holds just that one item.
                    assetsToRevert = mParams.Items;
                }
            }
            else
            {
                assetsToRevert = await HandleMultipleItemsAsync(mParams.Items, cancellationToken).ConfigureAwait(false);
            }

            return assetsToRevert;
        }

        private async Task<bool> HandleSingleItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            var fileContent = await mVersionControlSystem.GetFileContentStatusForItemAsync(item, GetFileContentStatusOptions.None, cancellation).ConfigureAwait(false);

            // Any status other than LatestVersion counts as needing an update.
            if (FileContentStatus.LatestVersion == fileContent.Status)
            {
                await mMessageDialog.ShowWarnAsync("The selected assets are already the latest version.\nUse the \"Version Control Details\" for more information.", "Got it").ConfigureAwait(false);

                return false;
            }
            else
            {
                return true;
            }
        }

        private async Task<IEnumerable<IBaseItem>> HandleMultipleItemsAsync(IEnumerable<IBaseItem> items, CancellationToken cancellation)
        {
            var assetsToRevert = Enumerable.Empty<IBaseItem>();

            var modifiedAssets = await GetModifiedAssetsAsync(items, cancellation).ConfigureAwait(false);

            // Silent and any unrecognised mode take the modified assets without prompting.
            switch (Mode)
            {
                case UpdateToLatetsVersionCommandActionMode.Silent:
                default:
                    assetsToRevert = modifiedAssets;
                    break;
                case UpdateToLatetsVersionCommandActionMode.Normal:

                    // Example: with 3 selected items and 1 modified, the question below is shown.
                    // With all 3 modified, the assets are taken with no prompt. With none
                    // modified, the user is warned and the result is empty.
                    if (modifiedAssets.Count == 0)
                    {
                        await mMessageDialog.ShowWarnWithGotItButtonAsync("The selected assets are already the latest version.\nUse the \"Version Control Details\" for more information.").ConfigureAwait(false);

                        assetsToRevert = Enumerable.Empty<IBaseItem>();
                    }
                    else if (modifiedAssets.Count != items.Count())
                    {
                        var result = await mMessageDialog.ShowQuestionWithWarningAsync("Some of the assets are already the latest version.\nUse the \"Version Control Details\" for more information.", "Got it", "Cancel").ConfigureAwait(false);

                        // Only an explicit No discards the selection. Any other result reverts
                        // just the modified subset, not the full selection.
                        if (result == MessageDialogResult.No)
                        {
                            assetsToRevert = Enumerable.Empty<IBaseItem>();
                        }
                        else
                        {
                            assetsToRevert = modifiedAssets;
                        }
                    }
                    else
                    {
                        assetsToRevert = modifiedAssets;
                    }

                    break;
            }

            return assetsToRevert;
        }


        /// <summary>
        /// Queries items one at a time with the shared token, so a cancel aborts the loop. The
        /// returned list keeps the input order.
        /// </summary>
        private async Task<IReadOnlyList<IBaseItem>> GetModifiedAssetsAsync(IEnumerable<IBaseItem> items, CancellationToken cancellation)
        {
            var added = new List<IBaseItem>();

            foreach (var item in items)
            {
                var fileContent = await mVersionControlSystem.GetFileContentStatusForItemAsync(item, GetFileContentStatusOptions.None, cancellation).ConfigureAwait(false);

                if (FileContentStatus.LatestVersion != fileContent.Status)
                {
                    added.Add(item);
                }
            }

            return added;
        }
    }
}
