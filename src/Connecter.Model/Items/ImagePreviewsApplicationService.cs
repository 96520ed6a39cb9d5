/*
 * Adds and removes custom image previews on items, and registers each change with the undo manager
 * so it can be undone and redone. The public methods call private Core methods. Core methods do
 * the work in per-item tasks that never throw: failures come back as result objects, and only the
 * per-item undo loops log exceptions. From those results the public methods build undo actions,
 * which are nested classes that call back into the same Core methods for redo. Removal can copy
 * preview files into a temp folder, so undo can rewrite them if they are gone. Settings decide
 * whether newly added previews are hidden and whether the user is asked about it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using sybelio.IO;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Exported to MEF as one shared instance, so the settings object and the dialog instance it
    /// uses are shared by every caller.
    /// </summary>
    [Export(typeof(IImagePreviewsApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImagePreviewsApplicationService : IImagePreviewsApplicationService
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IUndoManager mUndoManager;
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IMessageMediator mMessageMediator;
        private readonly IItemPreviewsManager mPreviewsManager;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;
        private readonly AddPreviewsSettingManager mSettings;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

        /// <summary>
        /// Resolves to TemporaryDataDirectory/ImagePreviewsApplicationService/DeletedPreviewImages,
        /// because GetType().Name gives the class name. Copies of removed preview files are written
        /// here under GUID names.
        /// </summary>
        private readonly DirectoryPath mTempDirectoryToStoreDeletedPreviewFiles;

        [ImportingConstructor]
        public ImagePreviewsApplicationService(
            sybelio.IO.IFileSystem fileSystem,
            IUndoManager undoManager,
            IItemsManager itemsManager,
            IItemTypeSystem itemTypeSystem,
            ISettingsManager settingsManager,
            IMessageMediator messageMediator,
            IItemPreviewsManager previewsManager,
            IMultiButtonDialog multiButtonDialog,
            IPopupNotificationsQueue popupNotificationQueue,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            AddPreviewsSettingManager settings)
        {
            mSettings = settings;
            mFileSystem = fileSystem;
            mUndoManager = undoManager;
            mItemsManager = itemsManager;
            mItemTypeSystem = itemTypeSystem;
            mMessageMediator = messageMediator;
            mMultiButtonDialog = multiButtonDialog;
            mPreviewsManager = previewsManager;
            mPopupNotificationQueue = popupNotificationQueue;
            mLoadingDialogPresenterService = loadingDialogPresenterService;

            mTempDirectoryToStoreDeletedPreviewFiles = settingsManager.TemporaryDataDirectory.GetChildDirectoryPath(GetType().Name, "DeletedPreviewImages");
        }

        /// <summary>
        /// Undo removes previews that the add put in place, matched by file path. Redo runs the add
        /// again through AddImagePreviewsCoreAsync with the original parameters, which may show the
        /// hide question again and registers no new undo action.
        /// </summary>
        private sealed class UndoAddImagePreviewsAction : IUndoAction
        {
            private const string Title = "Add previews";

            private readonly ImagePreviewsApplicationService mAppService;
            private readonly UndoAddImagePreviewsActionParams mUndoParams;
            private readonly AddImagePreviewsToItemsParams mRedoParams;

            public UndoActionInfo ActionInfo { get; private set; }

            public UndoAddImagePreviewsAction(ImagePreviewsApplicationService appService, UndoAddImagePreviewsActionParams undoParams, AddImagePreviewsToItemsParams redoParams)
            {
                mAppService = appService;
                mUndoParams = undoParams;
                mRedoParams = redoParams;

                ActionInfo = new UndoActionInfo(Title);
            }

            public async Task UndoAsync()
            {
                // Each item is handled on its own: an item that no longer exists is skipped, and
                // an exception is logged so the loop goes on with the next item.
                foreach (var undoItem in mUndoParams.UndoActionItems)
                {
                    try
                    {
                        var item = await mAppService.mItemsManager.GetItemByIDAsync(undoItem.ItemID).ConfigureAwait(false);
                        if (item is null)
                        {
                            continue;
                        }

                        // Previews have to be loaded before GetImagePreviews can show the ones to
                        // delete; otherwise the match below could find nothing.
                        if (!item.PreviewsState.HasFlag(ItemPreviewsState.Loaded))
                        {
                            await mAppService.mPreviewsManager.LoadItemPreviewsAsync(item, CancellationToken.None).ConfigureAwait(false);
                        }

                        var previews = item.GetImagePreviews().OfType<ICustomImagePreview>();
                        // Only custom previews whose FilePath was recorded for this item when the
                        // add ran are removed; previews added later or in other ways stay.
                        var toDelete = previews.Where(p => undoItem.PreviewFilePaths.Contains(p.FilePath)).ToArray();
                        if (toDelete.Any())
                        {
                            await mAppService.mPreviewsManager.DeleteCustomImagePreviewsAsync(item, toDelete).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while undoing add image previews {0}", undoItem);
                    }
                }
            }

            public async Task RedoAsync()
            {
                await mAppService.AddImagePreviewsCoreAsync(mRedoParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shared undo for both removal kinds: each recorded item gets its preview files back
        /// through AddPreviewsToItemAsync_NoThrow. Subclasses supply redo, which runs the matching
        /// removal again.
        /// </summary>
        private abstract class UndoRemoveImagePreviewsActionBase : IUndoAction
        {
            private const string Title = "Remove previews";

            protected readonly sybelio.IO.IFileSystem mFileSystem;
            protected readonly ImagePreviewsApplicationService mAppService;
            protected readonly IEnumerable<UndoRemoveImagePreviewsActionItem> mUndoParams;

            public UndoActionInfo ActionInfo { get; private set; }

            public UndoRemoveImagePreviewsActionBase(ImagePreviewsApplicationService appService, IEnumerable<UndoRemoveImagePreviewsActionItem> undoParams)
            {
                mAppService = appService;
                mFileSystem = appService.mFileSystem;
                mUndoParams = undoParams;

                ActionInfo = new UndoActionInfo(Title);
            }

            public async Task UndoAsync()
            {
                // Undo uses the stored AutoHidePreviews setting directly and never shows the hide
                // question.
                var autoHide = mAppService.mSettings.AutoHidePreviews;

                var addToTasks = new List<Task<AddImagePreviewsAppServiceResult>>();

                foreach (var undoItem in mUndoParams)
                {
                    try
                    {
                        // Items are looked up one after another, but the add tasks started for
                        // them run at the same time and are awaited together at the end.
                        var item = await mAppService.mItemsManager.GetItemByIDAsync(undoItem.ItemID).ConfigureAwait(false);
                        if (item is null)
                        {
                            continue;
                        }

                        var toRestorePreviews = undoItem.PreviewsData.Select(d => d.PreviewFilePath);
                        // Files are restored before the add task starts, so the add finds the
                        // image at its original path.
                        await RestoreMissingImageFilesFromFS(undoItem.PreviewsData).ConfigureAwait(false);

                        // The add task never throws, so the per-item catch only covers the item
                        // lookup and the file restore.
                        var addTask = mAppService.AddPreviewsToItemAsync_NoThrow(item, toRestorePreviews, autoHide);
                        addToTasks.Add(addTask);
                    }
                    catch (Exception ex)
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while getting item with id {0} for undo remove item previews", undoItem.ItemID);
                    }
                }

                await Task.WhenAll(addToTasks).ConfigureAwait(false);
            }

            public abstract Task RedoAsync();

            /// <summary>
            /// Writes a preview file back from its saved temp copy. It does this only when a temp
            /// path was recorded, the original path is missing and the temp copy still exists.
            /// Failures are logged for each file.
            /// </summary>
            private async Task RestoreMissingImageFilesFromFS(IEnumerable<RemovedImagePreviewData> previewsData)
            {
                foreach (var imagePreviewData in previewsData)
                {
                    if (imagePreviewData.SavedPreviewFileToRestoreIfMissingFilePath.IsNullOrEmpty()) { continue; }

                    try
                    {
                        if (!mFileSystem.FileExists(imagePreviewData.PreviewFilePath) && mFileSystem.FileExists(imagePreviewData.SavedPreviewFileToRestoreIfMissingFilePath))
                        {
                            // The original folder may have been removed with the file, so it is
                            // created again before writing.
                            mFileSystem.CreateDirectoryIfNotExists(imagePreviewData.PreviewFilePath.DirectoryPath);

                            var data = await mFileSystem.ReadFileBytesAsync(imagePreviewData.SavedPreviewFileToRestoreIfMissingFilePath).ConfigureAwait(false);
                            mFileSystem.CreateFile(imagePreviewData.PreviewFilePath.FullPath, data);
                        }
                    }
                    catch (Exception ex)
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while saving preview file to file system {0}", imagePreviewData.PreviewFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Redo runs RemoveImagePreviewsFromItemsCoreAsync with the same per-item parameters; it
        /// neither registers undo nor shows a popup.
        /// </summary>
        private sealed class UndoRemoveImagePreviewsAction : UndoRemoveImagePreviewsActionBase
        {
            private readonly IEnumerable<RemovePreviewsFromItemParams> mRedoParams;

            public UndoRemoveImagePreviewsAction(ImagePreviewsApplicationService appService, IEnumerable<UndoRemoveImagePreviewsActionItem> undoParams, IEnumerable<RemovePreviewsFromItemParams> redoParams)
                : base(appService, undoParams)
            {
                mRedoParams = redoParams;
            }

            public override Task RedoAsync() => mAppService.RemoveImagePreviewsFromItemsCoreAsync(mRedoParams);
        }

        /// <summary>
        /// Redo goes through RemoveAllImagePreivewsFromItemsCoreAsync, which asks the user again
        /// for confirmation. Previews are selected again from each item's current state.
        /// </summary>
        private sealed class UndoRemoveAllImagePreviewsAction : UndoRemoveImagePreviewsActionBase
        {
            private readonly RemoveAllImagePreviewsFromItemsParams mRedoParams;

            public UndoRemoveAllImagePreviewsAction(ImagePreviewsApplicationService appService, IEnumerable<UndoRemoveImagePreviewsActionItem> undoParams, RemoveAllImagePreviewsFromItemsParams redoParams)
                : base(appService, undoParams)
            {
                mRedoParams = redoParams;
            }

            public override Task RedoAsync() => mAppService.RemoveAllImagePreivewsFromItemsCoreAsync(mRedoParams);
        }

        public async Task<AddImagePreviewsToItemsAppServiceResult> AddImagePreviewsAsync(AddImagePreviewsToItemsParams prms)
        {
            var result = await AddImagePreviewsCoreAsync(prms).ConfigureAwait(false);

            // The undo data comes from the results, so it holds only the paths that were actually
            // added for each item.
            var undoParams = UndoAddImagePreviewsActionParams.FromResults(result.AddImagePreviewsResults);
            var undoAction = new UndoAddImagePreviewsAction(this, undoParams, prms);

            await mUndoManager.RegisterActionAsync(undoAction).ConfigureAwait(false);

            return result;
        }

        public Task RemoveImagePreviewsFromItemAsync(RemovePreviewsFromItemParams prms)
        {
            return RemoveImagePreviewsFromItemsAsync(new RemovePreviewsFromItemParams[] { prms });
        }

        public async Task RemoveImagePreviewsFromItemsAsync(IEnumerable<RemovePreviewsFromItemParams> prms)
        {
            var results = await RemoveImagePreviewsFromItemsCoreAsync(prms).ConfigureAwait(false);

            var undoParams = UndoRemoveImagePreviewsActionItem.FromResults(results);
            var undoAction = new UndoRemoveImagePreviewsAction(this, undoParams, prms);

            await mUndoManager.RegisterActionAsync(undoAction).ConfigureAwait(false);

            // The popup's UNDO button passes this action's ActionInfo to UndoIfActionMatchesAsync.
            mPopupNotificationQueue.PushNotification(PopupNotification.WithButton("PREVIEWS REMOVED", "UNDO", () =>
            {
                mUndoManager.UndoIfActionMatchesAsync(undoAction.ActionInfo);
            }));
        }

        public async Task<RemovedItemPreviewsAppServiceResult> RemoveAllImagePreivewsFromItemsAsync(RemoveAllImagePreviewsFromItemsParams prms)
        {
            var results = await RemoveAllImagePreivewsFromItemsCoreAsync(prms).ConfigureAwait(false);

            // When the user declines, the Core method returns an empty sequence, so no undo action
            // and no popup are created.
            if (results.Any())
            {
                var undoParams = UndoRemoveImagePreviewsActionItem.FromResults(results);
                var undoAction = new UndoRemoveAllImagePreviewsAction(this, undoParams, prms);

                await mUndoManager.RegisterActionAsync(undoAction).ConfigureAwait(false);

                mPopupNotificationQueue.PushNotification(PopupNotification.WithButton("PREVIEWS REMOVED", "UNDO", () =>
                {
                    mUndoManager.UndoIfActionMatchesAsync(undoAction.ActionInfo);
                }));
            }

            // Only successful results count: e.g. 3 items with 1 failure return the previews of
            // the other 2.
            var previews = results
                .Where(r => r.IsSuccessful)
                .SelectMany(r => r.Previews)
                .ToArray();

            return new RemovedItemPreviewsAppServiceResult(previews);
        }

        private async Task<AddImagePreviewsToItemsAppServiceResult> AddImagePreviewsCoreAsync(AddImagePreviewsToItemsParams prms)
        {
            var autoHide = mSettings.AutoHidePreviews;

            // The user is asked only when auto-hide is off, the question is still enabled, and
            // HasAutoHidePreviewsChanged is false; otherwise the stored setting decides.
            if (!autoHide && mSettings.ShowQuestionDialog && !mSettings.HasAutoHidePreviewsChanged)
            {
                autoHide = await AskUserToHidePreviewsAsync().ConfigureAwait(false);
            }

            var tasks = new List<Task<AddImagePreviewsAppServiceResult>>();

            foreach (var item in prms.Items)
            {
                // Items whose type does not support previews for their extension get no task, so
                // they add nothing to the result array.
                if (!mItemTypeSystem.GetItemType(item).SupportsPreviews(item.Extension)) { continue; }

                var task = AddPreviewsToItemAsync_NoThrow(item, prms.ImagePaths, autoHide);
                tasks.Add(task);
            }

            await Task.WhenAll(tasks);

            // t.Result is read after WhenAll; the tasks end with result objects instead of
            // exceptions, so Result does not throw here.
            if (tasks.Any(t => t.Result.IsFaulted))
            {
                var faultedTasks = tasks.Where(t => t.Result.IsFaulted).ToArray();
                // The general error appears only when the faulted count equals the number of items
                // passed in: 3 items with 3 faulted gives the general text, 2 of 3 gives the
                // partial one.
                if (faultedTasks.Length == prms.Items.Count())
                {
                    mMessageMediator.SendShowErrorMessage("Could not add previews.\nSomething went very wrong ...");
                }
                else
                {
                    mMessageMediator.SendShowErrorMessage("Adding previews to some files failed");
                }
            }
            else if (tasks.Any(t => t.Result.AddImagePreviewsResult.FailedPreviews.Any()))
            {
                var results = tasks.SelectMany(t => t.Result.AddImagePreviewsResult.FailedPreviews).ToArray();
                mMessageMediator.SendShowErrorMessage(FailedPreviewResultExtensions.BuildErrorMessage(results, prms.ImagePaths));
            }

            return new AddImagePreviewsToItemsAppServiceResult(tasks.Select(t => t.Result).ToArray());
        }

        private async Task<bool> AskUserToHidePreviewsAsync()
        {
            // Buttons set this captured variable; if the dialog closes without a button click, it
            // stays No and previews are not hidden.
            var dialogResult = MessageDialogResult.No;

            mMultiButtonDialog.Caption = "Hide previews?";
            mMultiButtonDialog.CloseOnButtonClick = true;
            mMultiButtonDialog.SetButtons(new IButtonInfo[]
            {
                new ButtonInfo("Yes", () => dialogResult = MessageDialogResult.Yes),
                new ButtonInfo("No", () => dialogResult = MessageDialogResult.No),
                new ButtonInfo("Always, don't show again", () =>
                {
                    dialogResult = MessageDialogResult.Yes;
                    mSettings.AutoHidePreviews = true;
                    mSettings.ShowQuestionDialog = false;
                }),
                new ButtonInfo("Never, don't show again", () =>
                {
                    dialogResult = MessageDialogResult.No;
                    mSettings.AutoHidePreviews = false;
                    mSettings.ShowQuestionDialog = false;
                }),
            });

            await mMultiButtonDialog.ShowDialogAsync().ConfigureAwait(false);

            return dialogResult == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Runs on the thread pool and turns any add exception into a Failed result, so
        /// Task.WhenAll over many items never throws. Images are copied into storage
        /// (ImageStorageMode.Copy).
        /// </summary>
        private Task<AddImagePreviewsAppServiceResult> AddPreviewsToItemAsync_NoThrow(IBaseItem item, IEnumerable<FilePath> images, bool hidePreviews)
        {
            return Task.Run(async () =>
            {
                AddImagePreviewsResult result = null;
                try
                {
                    result = await mPreviewsManager.AddCustomImagePreviewsAsync(item, images, ImageStorageMode.Copy, false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, $"Error while adding previews to item");
                    return AddImagePreviewsAppServiceResult.Failed(ex);
                }

                var hideFailed = false;

                // Hiding happens only after a successful add, and a hiding error is logged and
                // does not change the Successful result.
                if (hidePreviews)
                {
                    try
                    {
                        await HideImages(result.Previews).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        hideFailed = false;
                        sybelio.Diagnostics.Log.Error(ex, $"Error while hiding previews");
                    }
                }

                return AddImagePreviewsAppServiceResult.Successful(result, hideFailed);
            });
        }

        /// <summary>
        /// Deletes the previews from the item first; file copies are made only when that succeeds.
        /// A delete exception comes back as a Failed result carrying no file data.
        /// </summary>
        private Task<RemoveImagePreviewsAppServiceResult> RemovePreviewsFromItemAsync_NoThrow(IBaseItem item, IEnumerable<IImagePreview> previews, RemovePreviewsFromItemOptions options)
        {
            return Task.Run<RemoveImagePreviewsAppServiceResult>(async () =>
            {
                try
                {
                    await mPreviewsManager.DeleteCustomImagePreviewsAsync(item, previews).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while removing previews from item {0}", item);
                    return RemoveImagePreviewsAppServiceResult.Failed(ex);
                }

                // Only custom previews have file data to record; other preview kinds are still
                // passed to the result but can't be restored.
                var customImagePreviews = previews.OfType<ICustomImagePreview>();
                var previewsData = new List<RemovedImagePreviewData>();

                if (options.HasFlag(RemovePreviewsFromItemOptions.SaveFileCopies))
                {
                    await SaveImageFilesForRestoreAsync(customImagePreviews, previewsData).ConfigureAwait(false);
                }
                else
                {
                    // Without SaveFileCopies, only the original paths are recorded, so undo can
                    // re-add those files only if they still exist.
                    previewsData.AddRange(customImagePreviews.Select(p => new RemovedImagePreviewData(p.FilePath, null)));
                }

                return RemoveImagePreviewsAppServiceResult.Successful(item, previews, previewsData);
            });
        }

        /// <summary>
        /// For each existing, readable file: copy it to a GUID-named temp file, delete the
        /// original, and record both paths. A missing file or null data records a null temp path;
        /// an exception is logged and also records null.
        /// </summary>
        private async Task SaveImageFilesForRestoreAsync(IEnumerable<ICustomImagePreview> customImagePreviews, List<RemovedImagePreviewData> previewsData)
        {
            // The temp folder is created on every call before any copy is written into it.
            mFileSystem.CreateDirectoryIfNotExists(mTempDirectoryToStoreDeletedPreviewFiles);

            foreach (var p in customImagePreviews)
            {
                FilePath tempPath = null;
                try
                {
                    if (mFileSystem.FileExists(p.FilePath))
                    {
                        var data = await mFileSystem.ReadFileBytesAsync(p.FilePath).ConfigureAwait(false);
                        if (data != null)
                        {
                            tempPath = mTempDirectoryToStoreDeletedPreviewFiles.GetFilePath(GuidGenerator.NewStringGuid(true));
                            mFileSystem.CreateFile(tempPath.FullPath, data);
                            await mFileSystem.DeleteFileAsync(p.FilePath, true).ConfigureAwait(false);

                            previewsData.Add(new RemovedImagePreviewData(p.FilePath, tempPath));
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while deleting preview file {0}", p.FilePath);
                    previewsData.Add(new RemovedImagePreviewData(p.FilePath, null));
                    continue;
                }

                previewsData.Add(new RemovedImagePreviewData(p.FilePath, tempPath));
            }
        }

        private async Task<IEnumerable<RemoveImagePreviewsAppServiceResult>> RemoveImagePreviewsFromItemsCoreAsync(IEnumerable<RemovePreviewsFromItemParams> prms)
        {
            var tasks = new List<Task<RemoveImagePreviewsAppServiceResult>>();

            foreach (var p in prms)
            {
                var item = p.Item;
                // Previews are sorted by Index before deleting; the items themselves are handled
                // at the same time, one task each.
                var previews = p.Previews.OrderBy(preview => preview.Index).ToArray();
                var options = p.Options;

                var t = RemovePreviewsFromItemAsync_NoThrow(item, previews, options);
                tasks.Add(t);
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // WhenAll has finished, so reading Result does not block, and the array keeps the
            // results in parameter order.
            return tasks.Select(t => t.Result).ToArray();
        }

        private async Task<IEnumerable<RemoveImagePreviewsAppServiceResult>> RemoveAllImagePreivewsFromItemsCoreAsync(RemoveAllImagePreviewsFromItemsParams prms)
        {
            // Declining returns an empty sequence before any loading dialog is shown.
            var delete = await AskUserToDeletePreviewsAsync(prms).ConfigureAwait(false);
            if (!delete)
            {
                return Enumerable.Empty<RemoveImagePreviewsAppServiceResult>();
            }

            var loadingDialog = await mLoadingDialogPresenterService.CreateLoadingDialogAsync("Removing previews...", false).ConfigureAwait(false);

            var cancellationTokenSource = new CancellationTokenSource();

            // The cancel button only sets the token; it is checked before each item, so the item
            // being removed finishes first.
            loadingDialog.ShowDialogWithCancelButtonAsync(() =>
            {
                loadingDialog.UpdateLoadingMessage("Canceling...");
                cancellationTokenSource.Cancel();
            });

            var results = new List<RemoveImagePreviewsAppServiceResult>();

            try
            {
                try
                {
                    // Items are handled one at a time, unlike the parallel removal in
                    // RemoveImagePreviewsFromItemsCoreAsync, so cancel can stop between items.
                    foreach (var item in prms.Items)
                    {
                        cancellationTokenSource.Token.ThrowIfCancellationRequested();

                        // Only previews whose policy allows removal are taken, in Index order.
                        var toDelete = item.GetImagePreviews().Where(p => mPreviewsManager.GetPolicy(p).CanBeRemoved).OrderBy(p => p.Index).ToArray();
                        var r = await RemovePreviewsFromItemAsync_NoThrow(item, toDelete, prms.Options).ConfigureAwait(false);

                        results.Add(r);
                    }
                }
                catch (OperationCanceledException) { }
            }
            finally
            {
                // Runs on every exit path, so the loading dialog is stopped after cancel or an
                // unexpected exception.
                loadingDialog.StopLoadingAsync();
            }

            return results;
        }

        private async Task<bool> AskUserToDeletePreviewsAsync(RemoveAllImagePreviewsFromItemsParams prms)
        {
            var message = new ShowMessageDialogMessage();
            // An empty or null message in the parameters falls back to the default question text.
            message.Message = string.IsNullOrEmpty(prms.Message) ? "Remove previews?" : prms.Message;
            message.Options = MessageDialogOption.CancelButton;
            message.DialogType = prms.DialogType;
            message.YesButtonCaption = "Yes, remove";
            message.NoButtonCaption = "No";

            var result = await mMessageMediator.SendShowMessageDialogMessageAsync(message).ConfigureAwait(false);

            // Only Yes counts as consent; No or Cancel both return false.
            return result == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Finds the item behind each custom preview's file and hides those not yet hidden, all in
        /// one HideItemsAsync call.
        /// </summary>
        private async Task HideImages(IEnumerable<IImagePreview> previews)
        {
            var graphics = new List<IBaseItem>(previews.Count());

            foreach (var p in previews.OfType<ICustomImagePreview>())
            {
                var graphic = await mItemsManager.GetItemForAsync(p.FilePath.FullPath).ConfigureAwait(false);
                if (!graphic.IsHidden)
                {
                    graphics.Add(graphic);
                }
            }

            // The call is skipped when nothing needs hiding, e.g. when every preview is already
            // hidden.
            if (graphics.Count > 0)
            {
                await mItemsManager.HideItemsAsync(graphics).ConfigureAwait(false);
            }
        }
    }
}
