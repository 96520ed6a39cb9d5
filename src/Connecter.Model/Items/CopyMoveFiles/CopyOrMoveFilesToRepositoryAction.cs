using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.Items.CopyMoveFiles
{
    /// <summary>
    /// Copies or moves files into one folder. For each file whose name is already taken there the
    /// user chooses to replace it, to skip it or to keep both; cancelling any of these questions
    /// abandons the whole operation. The work runs under a cancellable loading dialog and gives
    /// the items at their new place.
    /// </summary>
    internal class CopyOrMoveFilesToRepositoryAction
    {
        private readonly TimeSpan LoadingDialogDelay = TimeSpan.FromSeconds(0.7);

        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly CopyOrMoveFilesToRepositoryActionParams mParams;

        public CopyOrMoveFilesToRepositoryAction(IFileSystem fileSystem,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IPopupNotificationsQueue popupNotificationsQueue,
            ILoadingDialogPresenterService loadingDialogService,
            IMultiButtonDialog multiButtonDialog,
            CopyOrMoveFilesToRepositoryActionParams prms)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mLoadingDialogService = loadingDialogService;
            mMultiButtonDialog = multiButtonDialog;
            mParams = prms;
        }

        public async Task<IEnumerable<IBaseItem>> ExecuteAsync()
        {
            var itemsData = await GetItemsDataAsync().ConfigureAwait(false);

            if (await AskAboutConflictingFilesAsync(itemsData).ConfigureAwait(false) == UserAction.Cancel)
                return Enumerable.Empty<IBaseItem>();

            itemsData.RemoveAll(d => d.Options == ConflictingFileOptions.DontCopy);
            if (itemsData.Count == 0)
                return Enumerable.Empty<IBaseItem>();

            var copyCataloguedData = mParams.Options.CopyCataloguedData;
            // A move takes the catalogued data along; only a copy of catalogued items asks.
            if (mParams.Options.Action == CopyMoveAction.Copy && !copyCataloguedData
                && mParams.Options.AskUserToCopyCataloguedData && itemsData.Any(d => d.Item.IsCatalogued))
            {
                var answer = await mMessageDialog.ShowQuestionAsync(
                    "Copy workspace data (previews, description, tags)?",
                    showCancel: true).ConfigureAwait(false);
                if (answer == MessageDialogResult.Cancel)
                    return Enumerable.Empty<IBaseItem>();
                copyCataloguedData = answer == MessageDialogResult.Yes;
            }

            return await CopyOrMoveAsync(itemsData, copyCataloguedData).ConfigureAwait(false);
        }

        /// <summary>
        /// A clash is only looked for when the item comes from another folder.
        /// </summary>
        private async Task<List<CopyMoveItemData>> GetItemsDataAsync()
        {
            var itemsData = new List<CopyMoveItemData>();

            foreach (var item in mParams.Items)
            {
                var data = new CopyMoveItemData(item, ConflictingFileOptions.None);
                itemsData.Add(data);

                try
                {
                    if (item.DirectoryPath != mParams.RepositoryPath)
                        data.NewFullPathExists = await mFileSystem.FileExistsAsync(mParams.RepositoryPath.GetFilePath(item.FileName)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while checking the target path of {0}", item.FilePath);
                }
            }

            return itemsData;
        }

        /// <summary>
        /// Closing a question without choosing counts as Cancel.
        /// </summary>
        private async Task<UserAction> AskAboutConflictingFilesAsync(IEnumerable<CopyMoveItemData> itemsData)
        {
            var action = mParams.Options.Action;

            foreach (var itemData in itemsData.Where(d => d.NewFullPathExists))
            {
                var userAction = UserAction.Cancel;
                var options = new MultiButtonDialogOptions(
                    string.Format("File '{0}' already exists in this location", itemData.Item.FileName.Value), true);

                options.SetButtons(
                    new ButtonInfo(string.Format("{0} and Replace", action), () =>
                    {
                        userAction = UserAction.Continue;
                        itemData.Options = ConflictingFileOptions.CopyAndReplace;
                    }, true),
                    new ButtonInfo(string.Format("Don't {0}", action), () =>
                    {
                        userAction = UserAction.Continue;
                        itemData.Options = ConflictingFileOptions.DontCopy;
                    }, true),
                    new ButtonInfo(string.Format("{0}, but keep both files", action), () =>
                    {
                        userAction = UserAction.Continue;
                        itemData.Options = ConflictingFileOptions.CopyButKeepBothFiles;
                    }, true),
                    new ButtonInfo("Cancel", () => userAction = UserAction.Cancel, true));

                await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);

                if (userAction == UserAction.Cancel)
                    return UserAction.Cancel;
            }

            return UserAction.Continue;
        }

        /// <summary>
        /// A failed item is logged and the others go on; the dialog says how many failed.
        /// Cancelling stops before the next item, and items already done stay done.
        /// </summary>
        private async Task<IEnumerable<IBaseItem>> CopyOrMoveAsync(List<CopyMoveItemData> itemsData, bool copyCataloguedData)
        {
            var action = mParams.Options.Action;
            var results = new List<IBaseItem>();
            var cancelSource = new CancellationTokenSource();

            var loadingDialog = await mLoadingDialogService.CreateLoadingDialogAsync(
                LoadingMessages.GetCopyMoveItemsLoadingMessage(action, itemsData), false).ConfigureAwait(false);
            loadingDialog.ShowDialogWithDelayAndCancelButton(LoadingDialogDelay, cancelSource);

            var failed = 0;
            try
            {
                foreach (var itemData in itemsData)
                {
                    if (cancelSource.IsCancellationRequested)
                        break;

                    // Only an explicit replace overwrites; a file with no clash keeps both, which
                    // is the same as a plain copy.
                    var fileExistsStrategy = itemData.Options == ConflictingFileOptions.CopyAndReplace
                        ? FileExistsStrategy.OverwriteIfExists
                        : FileExistsStrategy.CopyButKeepBothFiles;

                    try
                    {
                        ItemResult result;
                        if (action == CopyMoveAction.Move)
                            result = await mItemsManager.MoveItemToRepositoryInFSAsync(itemData.Item, mParams.RepositoryPath, new MoveItemToRepositoryOptions(fileExistsStrategy)).ConfigureAwait(false);
                        else
                            result = await mItemsManager.CopyItemToRepositoryInFSAsync(itemData.Item, mParams.RepositoryPath, new CopyItemToRepositoryOptions(copyCataloguedData, fileExistsStrategy)).ConfigureAwait(false);

                        if (result != null && result.Item != null)
                            results.Add(result.Item);
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        Log.Error(ex, "Error while {0} item {1} to {2}", action, itemData.Item.FilePath, mParams.RepositoryPath);
                    }
                }
            }
            finally
            {
                var verb = action == CopyMoveAction.Copy ? "Copying" : "Moving";
                if (failed == 0)
                    loadingDialog.StopLoadingAsync();
                else if (failed == itemsData.Count)
                    loadingDialog.StopLoadingAsync(verb + " files failed", LoadingDialogStatusMessage.Error);
                else
                    loadingDialog.StopLoadingAsync(string.Format("{0} {1} files failed", verb, failed), LoadingDialogStatusMessage.Error);
            }

            if (failed == 0 && !cancelSource.IsCancellationRequested)
                mPopupNotificationsQueue.PushNotification(action == CopyMoveAction.Copy ? "FILES COPIED SUCCESSFULLY" : "FILES MOVED SUCCESSFULLY");

            return results;
        }
    }
}
