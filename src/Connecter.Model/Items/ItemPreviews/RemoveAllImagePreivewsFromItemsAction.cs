/*
 * Removes the custom image previews that may be removed from a set of items, after a Yes/No
 * prompt, and makes the removal undoable. ExecuteAsync and RedoAsync both go through
 * RemoveAllImagePreivewsFromItemsAsync. That method asks the user, registers a background process
 * with a Stop button, and then handles the items one at a time until the list ends or Stop cancels
 * the shared token. ExecuteAsync then turns the per-item results into undo data and an undo
 * registration. The constructor's reporter and the current token source are the state that Stop,
 * the loop and the cleanup share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Model.Items.ItemPreviews
{
    internal class RemoveAllImagePreivewsFromItemsAction : RemoveImagePreviewsActionBase
    {
        public RemoveAllImagePreivewsFromItemsAction(IFileSystem fileSystem, IUndoManager undoManager, IItemsManager itemsManager, IMessageDialog messageDialog, IItemPreviewsManager itemPreviewsManager, IPopupNotificationsQueue popupNotificationsQueue, IBackgroundProcessesManager backgroundProcessesManager, AddPreviewsSettingManager settings, RemoveAllImagePreviewsFromItemsParams prms, DirectoryPath tempDirectorytoStoreDeletedPreviewFiles)
            : base(fileSystem, itemsManager, itemPreviewsManager, settings, tempDirectorytoStoreDeletedPreviewFiles)
        {
            this.mUndoManager                = undoManager;
            this.mMessageDialog              = messageDialog;
            this.mPopupNotificationsQueue    = popupNotificationsQueue;
            this.mBackgroundProcessesManager = backgroundProcessesManager;
            this.mParams                   = prms;
            // The caption depends only on whether the chosen option deletes the preview files or
            // only removes the previews.
            var reportermCaptionTitle = (mParams.Options == RemovePreviewsFromItemOptions.DeletePreviewFiles ? "Delete Custom Previews" : "Remove Custom Previews");
            // CancelCurrentAction is given to the reporter as its callback, so Stop can reach the
            // current token source.
            mBackgroundProcessReporter = new BackgroundProcessReporter( reportermCaptionTitle , "Removing previews...", BackgroundProcessStartupType.Automatic, false, true, false, 20, null, CancelCurrentAction);
        }

        public async Task<RemovedItemPreviewsAppServiceResult> ExecuteAsync()
        {
            // The result list is empty when the user answers No or the run is cancelled before the
            // first item.
            IEnumerable<RemoveImagePreviewsFromItemResult> results = await this.RemoveAllImagePreivewsFromItemsAsync().ConfigureAwait(false);
            if (results.Any())
            {
                // Undo data is built whenever any item was tried, even if none succeeded.
                this.mUndoParams = UndoRemoveImagePreviewsActionItem.FromResults(results);
            }
            IImagePreview[] removedPreviews = (from r in results
                                               where r.IsSuccessful
                                               from p in r.Previews
                                               select p).ToArray();
            // Registering with the undo manager needs at least one removed preview. For example,
            // one item that succeeds with 2 previews, one that fails and one that has no removable
            // previews give 2 previews, so the action is registered.
            if (removedPreviews.Any())
            {
                await this.mUndoManager.RegisterActionAsync(this).ConfigureAwait(false);
                // The UNDO button undoes only while this action still matches the one the undo
                // manager would undo.
                this.mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton("PREVIEWS REMOVED", "UNDO", () => this.mUndoManager.UndoIfActionMatchesAsync(ActionInfo), false));
            }
            return new RemovedItemPreviewsAppServiceResult(removedPreviews);
        }

        protected override Task RedoAsync()
        {           
            // Redo runs the whole flow again, including the prompt, so answering No makes the redo
            // do nothing.
            return RemoveAllImagePreivewsFromItemsAsync();
        }

        private async Task<IEnumerable<RemoveImagePreviewsFromItemResult>> RemoveAllImagePreivewsFromItemsAsync()
        {
            List<RemoveImagePreviewsFromItemResult> results = new List<RemoveImagePreviewsFromItemResult>();
            if (await AskUserToRemovePreviewsAsync().ConfigureAwait(false))
            {
                mPopupNotificationsQueue.PushNotification("PREVIEWS ARE BEING REMOVED NOW");
                // Each run, the first and each redo, gets its own token source and Stop, as the
                // run before disposed its source and a Stop there cancelled it and disabled Stop.
                mCancellationTokenSource = new CancellationTokenSource();
                mCancellationToken       = mCancellationTokenSource.Token;
                mBackgroundProcessReporter.CanStop = true;
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
                mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);
                try
                {
                    foreach (IBaseItem item in mParams.Items)
                    {
                        // Cancellation is checked only between items, so an item already in
                        // progress finishes before the loop stops.
                        this.mCancellationToken.ThrowIfCancellationRequested();
                        RemoveImagePreviewsFromItemResult result = await this.RemovePreviewsFromItemAsync(item).ConfigureAwait(false);
                        results.Add(result);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // This runs on completion, on cancellation and when any other exception
                    // escapes, so the process is always marked Finished and unregistered.
                    this.mCancellationTokenSource.Dispose();
                    this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
                    this.mBackgroundProcessesManager.UnregisterProcess(this.mBackgroundProcessReporter);
                }
            }
            return results;
        }

        private async Task<RemoveImagePreviewsFromItemResult> RemovePreviewsFromItemAsync(IBaseItem item)
        {
            RemoveImagePreviewsFromItemResult fileSystem;
            if (!item.PreviewsState.HasFlag(ItemPreviewsState.FullyLoaded))
            {
                // Previews are loaded without initialization, and this load ignores the Stop
                // token.
                await this.mPreviewsManager.LoadItemPreviewsAsync(item, NativePreviewLoadOptions.DoNotInitialize, CancellationToken.None).ConfigureAwait(false);
            }
            // Only previews whose policy allows removal are kept, sorted by Index. For example,
            // indexes 3, 1 and 2 with 2 not removable give [1, 3].
            IImagePreview[] itemPreviews = item.GetImagePreviews().Where<IImagePreview>((IImagePreview p) => this.mPreviewsManager.GetPolicy(p).CanBeRemoved).OrderBy<IImagePreview, int>((IImagePreview p) => p.Index).ToArray<IImagePreview>();
            if (itemPreviews.Any<IImagePreview>())
            {
                fileSystem = await this.RemovePreviewsFromItemAsync_NoThrow(item, itemPreviews, this.mParams.Options).ConfigureAwait(false);
            }
            else
            {
                // An item with nothing removable counts as successful but adds no previews to the
                // result.
                fileSystem = RemoveImagePreviewsFromItemResult.SuccessfulWithoutPreviews(item);
            }
            return fileSystem;
        }

        private async Task<bool> AskUserToRemovePreviewsAsync()
        {
            MessageDialogOptions options = new MessageDialogOptions();
            // A null or empty message falls back to the default question.
            options.Message = (!StringUtil.IsNullOrEmpty(mParams.Message) ? mParams.Message : "Remove previews?");
            options.ButtonOptions = MessageDialogButtonOption.YesNo;
            options.MessageType = mParams.DialogType;
            options.YesButtonCaption = "Yes, remove";
            options.NoButtonCaption = "No";
            MessageDialogResult messageDialogResult = await this.mMessageDialog.ShowDialogAsync(options).ConfigureAwait(false);
            // Any answer other than Yes, such as No, cancels the whole run.
            return messageDialogResult == MessageDialogResult.Yes;
        }

        private async Task CancelCurrentAction()
        {
            this.mBackgroundProcessReporter.Message = "Canceling...";
            // Stop is disabled and the status set to Stopping before the cancel, so the button
            // cannot be pressed again while the loop reaches its next check.
            this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopping;
            this.mBackgroundProcessReporter.CanStop = false;
            this.mCancellationTokenSource.Cancel();
        }

        private readonly IUndoManager mUndoManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly RemoveAllImagePreviewsFromItemsParams mParams;
        /// <summary>
        /// Replaced at the start of each run and disposed at its end.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        private CancellationToken mCancellationToken;
        /// <summary>
        /// Made once in the constructor and reused by every run, so each run resets CanStop and
        /// Status before registering it.
        /// </summary>
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;
    }
}
