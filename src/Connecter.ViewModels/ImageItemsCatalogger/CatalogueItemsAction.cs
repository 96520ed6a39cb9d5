/*
 * Runs image cataloguing over the chosen directories as a registered background process, with live
 * progress and popup notifications. ExecuteAsync marks the reporter running, registers it, and
 * publishes a start event carrying the cancellation token source. It then builds catalogue
 * parameters from the directory paths, the global folder ignore list, the token and options
 * derived from the settings, and awaits the cataloguer. Progress reports rewrite the reporter's
 * message, which the finished notification later shows as details. StopAction, held by the
 * reporter, cancels the run, and the finally block unregisters the process and publishes the
 * finished event.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ImageItemsCatalogger
{
    internal class CatalogueItemsAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly Connecter.Components.ImageItemsCatalogger.IImageItemsCatalogger mImageItemsCatalogger;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly CatalogueItemsActionParams mParams;

        /// <summary>
        /// The source is created once per action. Its token is captured here and handed to the
        /// cataloguer, and the source itself goes out with the start event.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource;
        private readonly CancellationToken mCancellationToken;

        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        private ImageItemsCataloggerSettings Settings
        {
            get { return this.mParams.Settings; }
        }

        public CatalogueItemsAction
        (
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            Connecter.Components.ImageItemsCatalogger.IImageItemsCatalogger imageItemsCatalogger,
            IPopupNotificationsQueue popupNotificationsQueue,
            IBackgroundProcessesManager backgroundProcessesManager,
            CatalogueItemsActionParams prms
        )
        {
            this.mMessageDialog = messageDialog;
            this.mSettingsManager = settingsManager;
            this.mImageItemsCatalogger = imageItemsCatalogger;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mBackgroundProcessesManager = backgroundProcessesManager;
            this.mCancellationTokenSource = new CancellationTokenSource();
            this.mCancellationToken = this.mCancellationTokenSource.Token;

            // StopAction is handed to the reporter, which links the background process to this
            // action's cancellation token source.
            this.mBackgroundProcessReporter = new BackgroundProcessReporter
            (
                "Tags from Keywords",
                "Tags images from embedded keywords",
                BackgroundProcessStartupType.Automatic,
                false,
                true,
                false,
                20,
                null,
                this.StopAction
            );

            this.mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                this.OnExecutionStarted();
                // Progress<T> captures the current synchronization context when it is constructed,
                // so message updates are posted there rather than run on the cataloguer's thread.
                var progress = new System.Progress<IImageItemsCataloggerProgressInfo>
                (
                    info => this.mBackgroundProcessReporter.Message = this.GetProgressText(info)
                );
                await this.CatalogItemsAsync(progress).ConfigureAwait(false);
                this.PushFinishedNotification();
            }
            catch (System.OperationCanceledException)
            {
                // A cancelled run ends without a finished or error notification, although the
                // finally block still unregisters the process.
                return;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while matching files");
                this.PushErroredNotification();
            }
            finally
            {
                // This runs on success, cancellation and failure alike, so the process is
                // unregistered however the run ends.
                this.OnExeutionFinished();
            }
        }

        private void OnExecutionStarted()
        {
            this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
            this.mBackgroundProcessesManager.RegisterProcess(this.mBackgroundProcessReporter);
            this.PushStartNotification();
            MessageBus.PublishEvent(new ImagesCatalogingStarted(this.mCancellationTokenSource));
        }

        private void OnExeutionFinished()
        {
            this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
            this.mBackgroundProcessesManager.UnregisterProcess(this.mBackgroundProcessReporter);
            MessageBus.PublishEvent(new ImagesCatalogingFinished());
        }

        private async Task CatalogItemsAsync(System.Progress<IImageItemsCataloggerProgressInfo> progress)
        {
            // The folder ignore list comes from the global settings manager, not from the action's
            // own settings. CreateOptions reads the current Settings at this point.
            var @params = new CatalogueImageItemsActionParams
            (
                this.mParams.DirectoryPaths,
                sybelio.IO.FilesFilter.FromString(this.mSettingsManager.GlobalFolderNamesIgnoreList),
                this.mCancellationToken,
                this.CreateOptions()
            );

            await this.mImageItemsCatalogger.CatalogueItemsAsync(@params, progress)
                .ConfigureAwait(false);
        }

        private void PushStartNotification()
        {
            this.mPopupNotificationsQueue.PushNotification
            (
                "Image files are now being processed",
                "Any new tags will be added to “Imported Keywords” parent tag"
            );
        }

        private void PushFinishedNotification()
        {
            this.mPopupNotificationsQueue.PushNotificationWithButton
            (
                "Processing of image files has finished",
                "See details",
                () =>
                {
                    // This turns the comma-separated progress text into paragraphs. For example,
                    // "Processed directories: 2, Processed files: 40, 3 new tags created, ..."
                    // becomes one count per paragraph, separated by blank lines. The text shown is
                    // the last message the progress callback set.
                    var message = this.mBackgroundProcessReporter.Message.Replace(", ", "\n\n");
                    this.mMessageDialog.ShowInfoAsync(message);
                }
            );
        }

        private void PushErroredNotification()
        {
            this.mPopupNotificationsQueue.PushErrorNotification
            (
                "Catalogging of images failed",
                "Unexpected error occured"
            );
        }

        /// <summary>
        /// PushFinishedNotification splits on the ", " separators in this string, so changing them
        /// changes the layout of the details dialog.
        /// </summary>
        private string GetProgressText(IImageItemsCataloggerProgressInfo info)
        {
            return string.Format
            (
                "Processed directories: {0}, Processed files: {1}, " +
                "{2} new tags created, {3} files added to {4} tags",
                info.ProcessedDirectoriesCount,
                info.ProcessedFilesCount,
                info.AddedTagsCount,
                info.AddedFilesCount,
                info.TagsWithAddedFilesCount
            );
        }
        private async Task StopAction()
        {
            // Stop requests after the first are skipped.
            if (!this.mCancellationTokenSource.IsCancellationRequested)
                this.mCancellationTokenSource.Cancel();
        }

        #region ToolSettings

        private ImageItemsCatalogueOptions CreateOptions()
        {
            System.Nullable<char> parentChildSeparator;
            parentChildSeparator = default(System.Nullable<char>);

            // Only the first character of the separator setting is used, so "/:" gives '/'. When
            // the setting has no text, the separator stays null.
            if (this.Settings.ParentChildSeparator.IsNotNullOrEmpty())
            {
                parentChildSeparator = this.Settings.ParentChildSeparator[0];
            }

            // Both folder-based repository modes ask the cataloguer for a separate tag hierarchy;
            // any other mode yields false.
            bool preferSeparateTagHierarchy =
                this.Settings.RepositoryMode == UseRepositoriesOption.AllFolders ||
                this.Settings.RepositoryMode == UseRepositoriesOption.SelectedFolderAndSubfodlers;

            bool ignoreWhitespaceInNames = this.Settings.IgnoreWhitespaceInNames;

            bool uppercaseFirstLetterInTagNames =
                this.Settings.UppercaseFirstLetterInTagNames;

            // The extension list and the ignored-tag list are copied into immutable arrays, so
            // later edits to the settings do not reach a run already started.
            var options = new ImageItemsCatalogueOptions
            (
                preferSeparateTagHierarchy,
                ignoreWhitespaceInNames,
                uppercaseFirstLetterInTagNames,
                parentChildSeparator,
                System.Collections.Immutable.ImmutableArray.ToImmutableArray
                (
                    this.Settings.ImageExtensions.Extensions
                ),
                System.Collections.Immutable.ImmutableArray.ToImmutableArray
                (
                    this.Settings.IgnoredTags
                )
            );

            return options;
        }

        #endregion
    }
}
