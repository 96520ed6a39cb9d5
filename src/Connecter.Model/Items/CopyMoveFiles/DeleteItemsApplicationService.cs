/*
 * Deletes items after a permission check, sending them to the recycle bin or deleting them
 * permanently depending on whether Shift is held. Callers pass either items or file paths. Paths
 * are turned into items through the items manager and then follow the same route as items, with
 * the results converted back to file results. Each public method first checks the delete
 * permission, then reads the keyboard state on the dispatcher, then hands the work to a
 * single-item, multi-item or items-and-previews action object, which does the deletion and shows
 * its dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Input;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items.CopyMoveFiles.Actions;
using Connecter.Services;

namespace Connecter.Model.Items.CopyMoveFiles
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeleteItemsApplicationService))]
    internal class DeleteItemsApplicationService : IDeleteItemsApplicationService
    {
        /// <summary>
        /// Permission id checked at the start of every public method before any item is touched.
        /// </summary>
        private const string DeletePermissionId = "7a8fb4d0-0b23-4614-970e-bf4f4b3502de";

        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IDispatcherService mDispatcher;
        private readonly IKeyboardService mKeyboardService;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

        [ImportingConstructor]
        public DeleteItemsApplicationService(
            IKeyboardService keyboardService,
            IItemsManager itemsManager,
            IPermissionsManager permissionsManager,
            IMessageDialog messageDialog,
            IDispatcherService dispatcher,
            ILoadingDialogPresenterService loadingDialogPresenterService)
        {
            this.mKeyboardService = keyboardService;
            this.mItemsManager = itemsManager;
            this.mMessageDialog = messageDialog;
            this.mDispatcher = dispatcher;
            this.mPermissionsManager = permissionsManager;
            this.mLoadingDialogPresenterService = loadingDialogPresenterService;
        }


        public async Task<IEnumerable<DeleteItemResult>> DeleteAsync(
            IEnumerable<IBaseItem> items)
        {
            // Without permission, the error dialog is started and each input item gets a failed
            // result carrying an InvalidOperationException, so callers still receive one result
            // per item.
            if (!this.mPermissionsManager.HasPermissionsFor(DeletePermissionId))
            {
                this.mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
                return items.Select(i => DeleteItemResult.Failed(i, new InvalidOperationException("You don't have permissions to perform this action"))).ToArray();
            }

            // Read once per call, before choosing single or multiple deletion, so every item in
            // the call goes to the same destination.
            var moveToRecycleBin = await this.CheckIfShouldMoveToRecycleBinAsync()
                .ConfigureAwait(false);

            // Exactly one item goes to the single-item action, and its result is wrapped in a
            // one-element array. Zero items, or two or more, go to the multi-item action, so three
            // selected items become one batch action.
            if (items.Count() == 1)
            {
                var deleteItemResult = await this.DeleteSingleFileAsync(items.First(), moveToRecycleBin)
                    .ConfigureAwait(false);

                return new[] { deleteItemResult };
            }

            return await this.DeleteMultipleFilesAsync(items, moveToRecycleBin).ConfigureAwait(false);
        }

        public async Task<IEnumerable<DeleteFileResult>> DeleteAsync(
            IEnumerable<FilePath> itemFilePaths)
        {
            if (!this.mPermissionsManager.HasPermissionsFor(DeletePermissionId))
            {
                // This overload shows the error through ShowError with an OK button rather than
                // ShowErrorAsync, and returns one failed result per path.
                this.mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return itemFilePaths.Select(p => DeleteFileResult.Failed(p, new InvalidOperationException("You don't have permissions to perform this action"))).ToArray();
            }

            var items = new List<IBaseItem>();

            foreach (var itemFilePath in itemFilePaths)
            {
                // Paths the items manager cannot resolve are dropped here and get no result. For
                // three paths with one unknown, two items are deleted and two results are
                // returned.
                var item = await this.mItemsManager.GetItemForAsync(itemFilePath).ConfigureAwait(false);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            // Goes through the item overload, which checks the permission again and makes the
            // single-or-multiple choice.
            var deletionResult = await this.DeleteAsync(items).ConfigureAwait(false);

            var results = deletionResult.Select(r => r.ToDeleteFileResult());

            return results.ToArray();
        }


        public async Task DeleteItemsAndPreviewsAsync(IEnumerable<IBaseItem> items)
        {
            if (this.mPermissionsManager.HasPermissionsFor(DeletePermissionId))
            {
                // Holds the same value as moveToRecycleBin in DeleteAsync: true when Shift is not
                // held.
                var deleteFromRecycleBin = await this.CheckIfShouldMoveToRecycleBinAsync().ConfigureAwait(false);

                var action = new DeleteItemsAndPreviewsAction(
                    this.mItemsManager,
                    this.mMessageDialog,
                    this.mLoadingDialogPresenterService,
                    new DeleteItemsAndPreviewsActionParams(items, deleteFromRecycleBin));

                await action.ExecuteAsync().ConfigureAwait(false);
                return;
            }

            // Unlike the DeleteAsync overloads, this method returns nothing to report the refusal,
            // so the dialog is the only signal.
            this.mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
        }

        private async Task<DeleteItemResult> DeleteSingleFileAsync(
            IBaseItem item,
            bool moveToRecycleBin)
        {
            // DeleteItemsActionOptions.None is passed for both single and multiple deletion from
            // this service.
            var action = new DeleteSingleItemAction(
                this.mItemsManager,
                this.mMessageDialog,
                new DeleteSingleFileActionParams(
                    item,
                    moveToRecycleBin,
                    DeleteItemsActionOptions.None));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task<IEnumerable<DeleteItemResult>> DeleteMultipleFilesAsync(
        IEnumerable<IBaseItem> items,
        bool moveToRecycleBin)
        {
            var action = new DeleteMultipleItemsAction(
                this.mItemsManager,
                this.mMessageDialog,
                this.mLoadingDialogPresenterService,
                new DeleteMultipleItemsActionParams(
                    items,
                    moveToRecycleBin,
                    DeleteItemsActionOptions.None));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task<bool> CheckIfShouldMoveToRecycleBinAsync()
        {
            // The keyboard is queried through the dispatcher at Normal priority. With Shift up the
            // result is true (recycle bin); with Shift held it is false (permanent deletion).
            return await this.mDispatcher.SendWorkAsync(() =>
                {
                    if (this.mKeyboardService.IsShiftActive() == false)
                    {
                        return true;
                    }

                    return false;
                }, DispatcherPriority.Normal).ConfigureAwait(false);
        }
    }
}
