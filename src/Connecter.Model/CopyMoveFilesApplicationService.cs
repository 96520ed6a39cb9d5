/*
 * Copies or moves files and folders into a target directory, asks the user how to resolve name
 * clashes, and shows progress while the work runs. File requests arrive as paths or as items.
 * Paths are turned into items, and each item from another directory is checked for a same-named
 * file at the target. The user settles each clash in turn through one shared multi-button dialog,
 * and the remaining items go through a copy or move loop behind a cancellable loading dialog.
 * Folder requests pass GetPathInfoAsync checks and then take either a single-folder path that
 * reports each refusal, or a batch path that quietly filters out clashing folders. Lookup and
 * per-item failures are logged and counted rather than ending the run, and the outcome is reported
 * at the end by error message or popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance serves every importer, and the same injected
    /// multi-button dialog is reconfigured for every conflict it shows.
    /// </summary>
    [ Export(typeof(ICopyMoveFilesApplicationService)) ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal class CopyMoveFilesApplicationService : ICopyMoveFilesApplicationService
    {
        /// <summary>
        /// Delay passed to every loading dialog before it appears: 0.7 seconds.
        /// </summary>
        private readonly TimeSpan LoadingDialogDelay = TimeSpan.FromSeconds(0.7);

        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogService;
        private readonly IMultiButtonDialog mMultiButtonDialog;

        [ ImportingConstructor ]
        public CopyMoveFilesApplicationService(IFileSystem fileSystem, 
                                                IItemsManager itemsManager, 
                                                IMessageMediator messageMediator,
                                                IRepositoriesManager repositoriesManager,
                                                IPopupNotificationsQueue popupNotificationsQueue,
                                                ILoadingDialogPresenterService loadingDialogService,
                                                IMultiButtonDialog multiButtonDialog)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageMediator = messageMediator;
            mMultiButtonDialog = multiButtonDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogService = loadingDialogService;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public async Task CopyOrMoveFilesToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<string> itemPaths, CopyMoveOptions options)
        {
            List<IBaseItem> items = new List<IBaseItem>();
            foreach (string itemPath in itemPaths)
            {
                try
                {
                    // A path whose lookup throws is logged and left out, and the remaining paths
                    // still go ahead, so the list handed on may be shorter than itemPaths or
                    // empty.
                    IBaseItem item = await this.mItemsManager.GetItemForAsync(itemPath);
                    items.Add(item);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while getting item for path {0}", itemPath);
                }
            }

            await CopyOrMoveFilesToRepositoryAsync(repositoryPath, items, options).ConfigureAwait(false);
        }

        public async Task CopyOrMoveFilesToRepositoryAsync(DirectoryPath repositoryPath, IEnumerable<IBaseItem> items, CopyMoveOptions options)
        {
            List<CopyMoveItemData> itemsData = new List<CopyMoveItemData>();
            foreach ( var item in items )
            {
                try
                {
                    var data = new CopyMoveItemData(item);
                    itemsData.Add(data);

                    // Items already in the target directory skip the existence check, so
                    // NewFullPathExists is not set for them and they never raise a conflict
                    // dialog.
                    if (item.DirectoryPath != repositoryPath)
                    {
                        var newPath = repositoryPath.GetFilePath(item.FileName);
                        data.NewFullPathExists = await mFileSystem.FileExistsAsync(newPath);
                    }
                }
                catch (Exception ex)
                {
                    // The data object is added before the existence check, so an item whose check
                    // throws stays in the list without a conflict flag and is still copied or
                    // moved.
                    Log.Error(ex, "Error while getting item for path {0}", item.FilePath);
                }
            }

            var itemsThatExistAlready = itemsData.Where(i => i.NewFullPathExists).ToList();
            if (itemsThatExistAlready.Count > 0)
            { 
                // Reset to true before each dialog, so closing the dialog without pressing a
                // resolving button counts as Cancel.
                bool cancelMultidialog = true;

                foreach (var itemData in itemsThatExistAlready)
                {
                    cancelMultidialog = true;
                    // One dialog per conflicting file, in list order. Each button writes its
                    // choice straight into that file's CopyMoveItemData through the captured
                    // itemData.
                    this.mMultiButtonDialog.Caption = $"File '{itemData.Item.FileName.Value}' already exists in this location";
                    this.mMultiButtonDialog.CloseOnButtonClick = true;

                    this.mMultiButtonDialog.SetButtons(new ButtonInfo($"{options.Action} and Replace", () => 
                    {
                        cancelMultidialog = false;
                        itemData.Options = ConflictingFileOptions.Replace;
                    }),
                    new ButtonInfo($"Don't {options.Action}", () => 
                    {
                        cancelMultidialog = false;
                        itemData.Options = ConflictingFileOptions.SkipMove;
                    }),
                    new ButtonInfo($"{options.Action}, but keep both files", () => 
                    {
                        cancelMultidialog = false;
                        itemData.Options = ConflictingFileOptions.KeepBoth;
                    }),
                    new ButtonInfo("Cancel", () => cancelMultidialog = true));

                    this.mMultiButtonDialog.ShowDialog();

                    // Cancel on any single file abandons the whole request. No file is copied or
                    // moved, including files that did not conflict and files whose conflict was
                    // already answered.
                    if (cancelMultidialog)
                        return;
                }

                // Files the user chose not to copy or move are dropped here, so the execute
                // methods normally see no SkipMove entries and their counts exclude them.
                itemsData.RemoveAll(d => d.Options == ConflictingFileOptions.SkipMove);
            }
            
            // Any action other than Copy takes the move path.
            if (options.Action == CopyMoveAction.Copy)
            {
                await this.ExecuteCopyAsync(repositoryPath, options, itemsData).ConfigureAwait(false);
            }
            else
            {
                await this.ExecuteMoveAsync(repositoryPath, options, itemsData).ConfigureAwait(false);
            }
        }

        public async Task CopyOrMoveFolderToNewParentAsync(IRepository repository, DirectoryPath newParentRepositoryPath, CopyMoveOptions options, bool askToMoveCopy)
        {
            if (askToMoveCopy)
            {
                string askMessage = options.Action == CopyMoveAction.Copy ? "Copy folder?" : "Move folder?";

                MessageDialogResult result = await this.mMessageMediator.SendShowQuestionMessageAsync(askMessage, "Yes", "No", false, "Cancel").ConfigureAwait(false);
                // Only answer One carries on. Any other answer ends the operation here.
                if (result != MessageDialogResult.One)
                    return;
            }

            try
            { 
                // The destination keeps the source folder's name, under the new parent.
                var folderDestinationPath = newParentRepositoryPath.GetChildDirectoryPath(repository.Name);

                // The checks run in a fixed order and stop at the first refusal: moving into its
                // own subtree, a clash with catalogued content, then a plain clash on disk. The
                // catalogued check comes before the plain one, so a destination that both exists
                // and holds catalogued items gets the more specific message.
                if (folderDestinationPath.IsSubdirectoryOf(repository.DirectoryPath))
                {
                    await this.mMessageMediator.SendShowErrorMessageAsync("The destination folder is a subfolder of the source folder").ConfigureAwait(false);
                    return;
                }

                var pathInfo = await mRepositoriesManager.GetPathInfoAsync(folderDestinationPath).ConfigureAwait(false);

                if (pathInfo.ContainsCataloguedItems)
                {
                    await this.mMessageMediator.SendShowErrorMessageAsync("A folder with the same name with catalogued files already exists in this location").ConfigureAwait(false);
                    return;
                }

                if (pathInfo.ExistsInFS)
                {
                    await this.mMessageMediator.SendShowErrorMessageAsync("A folder with the same name already exists in this location").ConfigureAwait(false);
                    return;
                }

                bool copyCataloguedData = options.CopyCataloguedData;
                // The catalogued-data question applies only to copies, and only when the option is
                // not already on and asking is allowed.
                if (options.Action == CopyMoveAction.Copy && copyCataloguedData == false && options.AskUserToCopyCataloguedData)
                {
                    copyCataloguedData = await this.AskUserToCopyCataloguedDataForRepositoriesAsync().ConfigureAwait(false);
                }

                var dialog = await this.mLoadingDialogService.CreateLoadingDialogAsync(this.BuildLoadingMessageForRepositories(options, new[] { repository }), false).ConfigureAwait(false);

                try
                {
                    // The show task is not awaited, so the copy or move starts at once while the
                    // dialog waits out its delay.
                    dialog.ShowDialogWithDelayAsync(this.LoadingDialogDelay);

                    if (options.Action == CopyMoveAction.Move)
                    {
                        await this.mRepositoriesManager.MoveRepositoryInFSAsync(repository, newParentRepositoryPath).ConfigureAwait(false);
                    }
                    else
                    {
                        var copyOptions = new CopyRepositoryOptions(copyCataloguedData);
                        await this.mRepositoriesManager.CopyRepositoryInFSAsync(repository, newParentRepositoryPath, copyOptions).ConfigureAwait(false);
                    }
                }
                finally
                {
                    // Runs whether the filesystem call succeeds or throws, so the loading dialog
                    // is closed before the outer catch reports the error.
                    dialog.StopLoadingAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while moving folder");

                this.mMessageMediator.SendShowErrorMessageAsync((options.Action == CopyMoveAction.Move) ? "Could not move folder.\nSomething went very wrong ..." : "Could not copy folder.\nSomething went very wrong ...");
            }
        }

        public async Task CopyOrMoveFoldersToNewParentAsync(DirectoryPath newParentRepositoryPath, IEnumerable<string> repositoryPaths, CopyMoveOptions options, bool askToMoveCopy)
        {
            // A single path goes straight to the single-folder method, where every refusal gets
            // its own error message. Two or more paths are filtered first. For example, if two
            // paths are given and one clashes, the one that survives still goes through the
            // single-folder method, including its Yes/No question.
            if (repositoryPaths.Count() == 1)
            {
                var theRepositoryPath = repositoryPaths.First();

                var theRepository = await this.mRepositoriesManager.GetRepositoryAsync(theRepositoryPath.ToDirectoryPath()).ConfigureAwait(false);
                await this.CopyOrMoveFolderToNewParentAsync(theRepository, newParentRepositoryPath, options, askToMoveCopy).ConfigureAwait(false);
            }
            else
            {
                var repositories = new List<IRepository>();

                foreach (var repositoryPath in repositoryPaths.Select(p => DirectoryPath.Create(p)))
                {
                    try
                    {
                        var childPath = newParentRepositoryPath.GetChildDirectoryPath(repositoryPath.Name);
                        var childPathInfo = await this.mRepositoriesManager.GetPathInfoAsync(childPath);

                        // When there are several folders, any folder that would clash at the
                        // destination is silently left out. So is one whose path is not contained
                        // in a catalogued location, one that would land in its own subtree, or
                        // one whose lookup throws.
                        if (childPathInfo.IsContained && !childPathInfo.ExistsInFS && !childPathInfo.ContainsCataloguedItems && !childPath.IsSubdirectoryOf(repositoryPath))
                        {
                            var repository = await this.mRepositoriesManager.GetRepositoryAsync(repositoryPath);
                            repositories.Add(repository);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while getting repository for path {0}", repositoryPath);
                    }
                }

                // If every folder is filtered out or fails lookup, nothing happens and no message
                // is shown.
                if (repositories.Count > 0)
                {
                    if (repositories.Count == 1)
                    {
                        await this.CopyOrMoveFolderToNewParentAsync(repositories.First(), newParentRepositoryPath, options, askToMoveCopy).ConfigureAwait(false);
                    }
                    else
                    {
                        await this.CopyOrMoveMultipleRepositoriesAsync(newParentRepositoryPath, options, repositories).ConfigureAwait(false);
                    }
                }
            }
        }

        private async Task CopyOrMoveMultipleRepositoriesAsync(DirectoryPath newParentRepositoryPath, CopyMoveOptions options, List<IRepository> repositories)
        {
            bool copyCataloguedData = options.CopyCataloguedData;
            // Asked once for the whole batch, before any folder is touched, and the answer applies
            // to every copy.
            if (copyCataloguedData == false && options.AskUserToCopyCataloguedData)
            {
                copyCataloguedData = await this.AskUserToCopyCataloguedDataForRepositoriesAsync().ConfigureAwait(false);
            }

            int numberReposNotMoved = 0;
            var dialog = await this.mLoadingDialogService.CreateLoadingDialogAsync(this.BuildLoadingMessageForRepositories(options, repositories), false).ConfigureAwait(false);
            try
            {
                dialog.ShowDialogWithDelayAsync(this.LoadingDialogDelay);

                // Folders are processed one at a time. A failure is logged and counted, and the
                // loop goes on to the next folder.
                foreach (var repo in repositories)
                {
                    try
                    {
                        if (options.Action == CopyMoveAction.Move)
                        {
                            await this.mRepositoriesManager.MoveRepositoryInFSAsync(repo, newParentRepositoryPath).ConfigureAwait(false);
                        }
                        else
                        {
                            var copyOptions = new CopyRepositoryOptions(copyCataloguedData);
                            await this.mRepositoriesManager.CopyRepositoryInFSAsync(repo, newParentRepositoryPath, copyOptions).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        numberReposNotMoved++;
                        Log.Error(ex, "Error whle copy/move folder");
                    }
                }

                await dialog.StopLoadingAsync().ConfigureAwait(false);

                // For example, with three folders and three failures, the message says these
                // folders failed. With one failure out of three, it says some folders failed. When
                // nothing fails, no message is shown.
                if (numberReposNotMoved > 0)
                {
                    string messageFail = null;
                    if (numberReposNotMoved == repositories.Count)
                        messageFail = options.Action == CopyMoveAction.Copy ? "Copying these folders failed" : "Moving these folders failed";
                    else
                        messageFail = options.Action == CopyMoveAction.Copy ? "Copying some folders failed" : "Moving some folders failed";

                    await this.mMessageMediator.SendShowErrorMessageAsync(messageFail).ConfigureAwait(false);
                }
            }
            finally
            {
                // Closes the dialog even when loading-message creation succeeded but something
                // later threw outside the per-folder catch.
                dialog.StopLoadingAsync();
            }
        }

        private async Task ExecuteMoveAsync(DirectoryPath repositoryPath, CopyMoveOptions options, List<CopyMoveItemData> itemsData)
        {
            // The token source is handed to the dialog's cancel button. The loop checks the token
            // only between items, so a move already in progress finishes first.
            var cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;

            var loadingDialog = this.mLoadingDialogService.CreateLoadingDialog(this.BuildLoadingMessage(options, itemsData), false);

            loadingDialog.ShowDialogWithDelayAndCancelButton(this.LoadingDialogDelay, cancelSource);

            int moveErrors = 0;
            try
            {
                foreach (var itemData in itemsData)
                {
                    // Cancelling throws OperationCanceledException out of the method. The finally
                    // block closes the dialog, and the summary message below is skipped.
                    cancelToken.ThrowIfCancellationRequested();
                    if (itemData.Options == ConflictingFileOptions.SkipMove)
                        continue;

                    // Only an explicit Replace choice overwrites. Every other option value,
                    // KeepBoth included, maps to Rename.
                    var newName = (itemData.Options == ConflictingFileOptions.Replace) ? FileExistsStrategy.Replace : FileExistsStrategy.Rename;
                    var moveOptions = new MoveItemToRepositoryOptions(newName);

                    try
                    {
                        await mItemsManager.MoveItemToRepositoryInFSAsync(itemData.Item, repositoryPath, moveOptions).ConfigureAwait(false);
                        // The counter grows for each move that returns without throwing, so it
                        // ends equal to the number of completed moves.
                        moveErrors++;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while moving item {0} to {1}", itemData.Item.FilePath, repositoryPath);
                    }
                }
            }
            finally
            {
                loadingDialog.StopLoadingAsync();
            }

            // Compares completed moves with the list size. For example, with 5 items and 3
            // completed, the message is "Moving some files failed". With 0 completed it is "Moving
            // files failed". When all 5 complete, a popup is pushed. An empty list gives 0 == 0,
            // which fails the else-if, so nothing is shown.
            if (moveErrors != itemsData.Count)
            {
                await this.mMessageMediator.SendShowErrorMessageAsync(moveErrors == 0 ? "Moving files failed" : "Moving some files failed").ConfigureAwait(false);
            }
            else if (moveErrors > 0)
            { 
                this.mPopupNotificationsQueue.PushNotification(new PopupNotification("FILES MOVED SUCCESSFULLY"));
            }
        }

        private async Task ExecuteCopyAsync(DirectoryPath repositoryPath, CopyMoveOptions options, List<CopyMoveItemData> itemsData)
        {
            int copyErrors = 0;
            var copyCataloguedData = options.CopyCataloguedData;
            // The question is asked only when at least one item is catalogued, and the single
            // answer applies to every item in the loop.
            if (options.AskUserToCopyCataloguedData && itemsData.Any(d => d.Item.IsCatalogued))
                copyCataloguedData = this.AskUserToCopyCataloguedData(itemsData);

            var cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;

            var loadingDialog = this.mLoadingDialogService.CreateLoadingDialog(this.BuildLoadingMessage(options, itemsData), false);

            loadingDialog.ShowDialogWithDelayAndCancelButton(this.LoadingDialogDelay, cancelSource);

            try
            { 
                foreach (var itemData in itemsData)
                {
                    // Same cancellation rule as the move loop: the token is checked before each
                    // item, and cancelling skips the summary below.
                    cancelToken.ThrowIfCancellationRequested();
                    if (itemData.Options == ConflictingFileOptions.SkipMove)
                        continue;

                    var copyDataOption = copyCataloguedData;
                    var newName = (itemData.Options == ConflictingFileOptions.Replace) ? FileExistsStrategy.Replace : FileExistsStrategy.Rename;
                    var copyOptions = new CopyItemToRepositoryOptions(copyDataOption, newName);

                    try
                    {
                        await this.mItemsManager.CopyItemToRepositoryInFSAsync(itemData.Item, repositoryPath, copyOptions).ConfigureAwait(false);
                        // As in the move loop, this counter grows once per copy that returns
                        // without throwing.
                        copyErrors++;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while moving item {0} to {1}", itemData.Item.FilePath, repositoryPath);
                    }
                }

                // The summary runs inside try, so the loading dialog shows the error text before
                // finally closes it. For example, with 5 items and 3 completed, it shows "Copying
                // 2 files failed". With all 5 completed, it pushes the success popup instead.
                if (copyErrors == 0)
                { 
                    loadingDialog.StopLoadingAsync("Copying files failed", LoadingDialogStatusMessage.Error);
                }
                else if (copyErrors != itemsData.Count)
                { 
                    loadingDialog.StopLoadingAsync("Copying " + (itemsData.Count - copyErrors).ToString() + " files failed", LoadingDialogStatusMessage.Error);
                }
                else
                {
                    this.mPopupNotificationsQueue.PushNotification(new PopupNotification("FILES COPIED SUCCESSFULLY"));
                }
            }
            finally
            {
                loadingDialog.StopLoadingAsync();
            }
        }

        private string BuildLoadingMessage(CopyMoveOptions options, List<CopyMoveItemData> itemsData)
        { 
            var sb = new StringBuilder();
            
            if (options.Action == CopyMoveAction.Copy)
                sb.Append("Copying ");
            else
                sb.Append("Moving ");
            
            // Gives "Copying 'name'" for a single item and "Moving 4 files..." for four. An empty
            // list falls to the else branch and reads "0 files...".
            if (itemsData.Count == 1)
            { 
                sb.AppendFormat("'{0}'", itemsData.First().Item.FileName.Value);
            }
            else
            { 
                sb.AppendFormat("{0} files...", itemsData.Count);
            }

            return sb.ToString();
        }

        private string BuildLoadingMessageForRepositories(CopyMoveOptions options, IEnumerable<IRepository> repositories)
        { 
            var sb = new StringBuilder();
            
            if (options.Action == CopyMoveAction.Copy)
                sb.Append("Copying ");
            else
                sb.Append("Moving ");
            
            // The sequence is enumerated up to three times here, which is harmless for the arrays
            // and lists passed in this class.
            if (repositories.Count() == 1)
            { 
                sb.AppendFormat("'{0}'", repositories.First().Name);
            }
            else
            { 
                sb.AppendFormat("{0} folders...", repositories.Count());
            }

            return sb.ToString();
        }

        private bool AskUserToCopyCataloguedData(List<CopyMoveItemData> itemsData)
        {
            var showMessage = new ShowMessageDialogMessage()
            {
                Options = MessageDialogOption.TwoLinesMessage
            };

            // When any file was marked Replace, the dialog warns that the workspace data will be
            // replaced as well. Whether it reads "This file" or "Some files" depends on the total
            // item count, not on how many items were marked Replace.
            if (itemsData.Any(d => d.Options == ConflictingFileOptions.Replace))
            {
                showMessage.DialogType = MessageDialogType.YesNoCancel;
                if (itemsData.Count == 1)
                    showMessage.Message = "This file has workspace data (previews, description, categories) assigned.\n\nThe workspace data will also be replaced.";
                else
                    showMessage.Message = "Some files have workspace data (previews, description, categories) assigned.\n\nThe workspace data will also be replaced.";

                showMessage.YesButtonCaption = "Yes, Replace";
            }
            else
            {
                showMessage.DialogType = MessageDialogType.YesNo;
                showMessage.Message = "Copy workspace data (previews, description, categories)?";
            }

            var result = this.mMessageMediator.SendShowMessageDialogMessage(showMessage);

            // Only result One turns catalogued-data copying on. Every other result, Cancel
            // included, returns false, and the copy still goes ahead.
            return result == MessageDialogResult.One;
        }

        private async Task<bool> AskUserToCopyCataloguedDataForRepositoriesAsync()
        {
            // Only result One counts as agreement. No, Cancel or any other result returns false,
            // and the caller then copies without catalogued data.
            var result = await this.mMessageMediator.SendShowQuestionMessageAsync("Copy workspace data (previews, description, categories)?", "Yes", "No", false, "Cancel").ConfigureAwait(false);

            return (result == MessageDialogResult.One);
        }
    }
}
