/*
 * Removes a set of items from version control, but only after two gates: no item may still have
 * running or pending actions, and the user must confirm an irreversible removal. ExecuteAsync
 * drives this flow with the injected dialog, version control system and notification queue, and
 * takes the items from a separate parameter object. Cancellation ends the action silently. Any
 * other failure is logged in the background and then shown as an unexpected-error popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.VersionControlSystem {
    internal class RemoveFromVersionControlContextMenuAction {
        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly RemoveFromVersionControlContextMenuActionParams mParams;

        public RemoveFromVersionControlContextMenuAction(IMessageDialog messageDialog,
                                                         IVersionControlSystem versionControlSystem,
                                                         IPopupNotificationsQueue popupNotificationsQueue,
                                                         RemoveFromVersionControlContextMenuActionParams prms) {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mParams = prms;
        }

        public async Task ExecuteAsync() {
            try {
                // This runs before the confirmation so the user is never asked to confirm a
                // removal that cannot go ahead. When it returns false, the warning has already
                // been shown.
                if (!await VerifyNoRunningActionsAreAvailableAsync(mParams.Items).ConfigureAwait(false)) {
                    return;
                }
                var confirmationResult = await mMessageDialog.ShowQuestionWithWarningAsync("This will permanently remove all versioned content and its metadata.\nThere’s no undo!", "Remove", "Cancel").ConfigureAwait(false);
                // Any choice other than Yes ends the action without removing anything.
                if (confirmationResult.UserChoice != MessageDialogUserChoice.Yes) {
                    return;
                }
                await mVersionControlSystem.RemoveFromVersionControlAsync(mParams.Items).ConfigureAwait(false);
            }
            catch (OperationCanceledException) {}
            catch (Exception ex) {
                // Logging runs on a thread-pool task that is not awaited, so the popup does not
                // wait for the log write.
                Task.Run(() => Log.Error(ex, "Error while removing from version control"));
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// Checks each item in turn and stops at the first busy one, showing a single warning. An
        /// empty sequence returns true.
        /// </summary>
        private async Task<bool> VerifyNoRunningActionsAreAvailableAsync(IEnumerable<IBaseItem> items) {
            foreach (var item in items) {
                if (await mVersionControlSystem.HasRunningOrPendingActionsForItemAsync(item).ConfigureAwait(false)) {
                    await mMessageDialog.ShowWarnWithGotItButtonAsync("There is ongoing process(es) related to the current selection that must be finalized first.\nCheck \"Sync Queue\" for details.").ConfigureAwait(false);
                    return false;
                }
            }
            return true;
        }
    }

    internal class RemoveFromVersionControlContextMenuActionParams {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public RemoveFromVersionControlContextMenuActionParams(IEnumerable<IBaseItem> items) {
            Items = items;
        }
    }
}
