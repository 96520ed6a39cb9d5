/*
 * Auto-assigns image files as custom previews of items on a background task. It picks a directory
 * match strategy from the settings, then walks each configured directory with its own
 * MatchPreviewsDirectoryEnumerator, which calls back once per item. For each item the callback
 * matches images and may remove existing custom previews. It then adds the matched images and
 * reports progress. The chosen strategy and the access-violation state are shared across all
 * items. The first workspace access failure is stored and rethrown when the next item finishes.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;
    using sybelio.IO;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;

    internal class ItemPreviewsMatchAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IItemPreviewsMatchSettingsBase mMatchSettings;
        private readonly IImageFilesToItemMatchStrategy mImageFilesToItemMatchStrategy;
        private readonly IEnumerable<DirectoryPath> mDirectories;
        private readonly IPreviewsMatchProgress mProgress;
        /// <summary>
        /// Volatile so that the value set by an add is seen by the check that runs at the start of
        /// each item's finish step, whichever thread runs the continuation.
        /// </summary>
        private volatile bool mHasAccessViolations;
        /// <summary>
        /// Holds the first WorkspaceAccessException caught while adding; only read once the flag
        /// above is true.
        /// </summary>
        private WorkspaceAccessException mWorkspaceAccessException;
        /// <summary>
        /// Assigned at the start of the background task, before any directory is enumerated,
        /// because every item callback calls Match on it.
        /// </summary>
        private IMatchStrategy mMatchStrategy;

        public ItemPreviewsMatchAction(
            IFileSystem fileSystem,
            IItemTypeSystem itemTypeSystem,
            IItemPreviewsMatchSettingsBase matchSettings,
            IItemPreviewsManager previewsManager,
            IItemsManager itemsManager,
            IImageFilesToItemMatchStrategy imageFilesToItemMatchStrategy,
            IEnumerable<DirectoryPath> directories,
            IPreviewsMatchProgress progress)
        {
            this.mFileSystem = fileSystem;
            this.mItemsManager = itemsManager;
            this.mItemTypeSystem = itemTypeSystem;
            this.mItemPreviewsManager = previewsManager;
            this.mMatchSettings = matchSettings;
            this.mImageFilesToItemMatchStrategy = imageFilesToItemMatchStrategy;
            this.mDirectories = directories;
            this.mProgress = progress;
        }

        /// <summary>
        /// Directories are enumerated one after another, never in parallel. The cancellation token
        /// is also passed to Task.Run, so a cancellation raised before the task starts keeps the
        /// body from running at all.
        /// </summary>
        public Task ExecuteAsync()
        {
            Analytics.TrackFeature(Analytics.Features.Files_AutoAssignPreviews);

            return Task.Run(
                async () =>
                    {
                        // Must come before the loop; an unsupported DirectoryMode throws here and
                        // faults the returned task before any item is touched.
                        this.mMatchStrategy = this.GetMatchStrategy();

                        foreach (var directory in this.mDirectories)
                        {
                            var itemDirectoryEnumerator = new MatchPreviewsDirectoryEnumerator(
                                this.mFileSystem,
                                this.mItemsManager,
                                this.mItemTypeSystem,
                                this.mItemPreviewsManager,
                                this.mMatchSettings,
                                this.mImageFilesToItemMatchStrategy,
                                directory);

                            await itemDirectoryEnumerator.EnumerateItemsAsync(
                                this.mProgress.CancellationToken,
                                this.OnItemEnumeratedAsync).ConfigureAwait(false);
                        }
                    }, this.mProgress.CancellationToken);
        }

        /// <summary>
        /// Every strategy wraps the same image-file strategy and differs only in which directories
        /// it searches. Any DirectoryMode outside the four handled values throws
        /// NotSupportedException.
        /// </summary>
        private IMatchStrategy GetMatchStrategy()
        {
            if (this.mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.SameDirectory)
            {
                return new SameDirectoryMatchStrategy(
                    this.mImageFilesToItemMatchStrategy);
            }

            if (this.mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ParentDirectory)
            {
                return new ParentDirectoryMatchStrategy(
                    this.mImageFilesToItemMatchStrategy);
            }

            if (this.mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.Subdirectories)
            {
                return new SubdirectoriesMatchStrategy(
                    this.mImageFilesToItemMatchStrategy);
            }

            if (this.mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.SameLevelDirectories)
            {
                return new SameLevelDirectoriesMatchStrategy(
                    this.mImageFilesToItemMatchStrategy);
            }

            throw new NotSupportedException("DirectoryMode is not supported");
        }

        private async Task OnItemEnumeratedAsync(
            IBaseItem item,
            MatchPreviewsDirectoryEnumerator itemDirectoryEnumerator)
        {
            // Per item, the started notification always precedes Match, and the finish step runs
            // only after Match returns.
            var match = new ItemPreviewsMatch(item);
            this.mImageFilesToItemMatchStrategy.MatchForItemStarted(item);
            this.mMatchStrategy.Match(match, itemDirectoryEnumerator);
            await this.OnItemMatchFinishedAsync(match).ConfigureAwait(false);
        }

        private async Task OnItemMatchFinishedAsync(ItemPreviewsMatch match)
        {
            // An access failure recorded by an earlier item is rethrown from this callback, so it
            // propagates into EnumerateItemsAsync instead of being logged again.
            if (this.mHasAccessViolations)
            {
                throw this.mWorkspaceAccessException;
            }

            // Pausing happens before the cancellation check, so a cancel requested while paused is
            // seen as soon as the pause ends.
            this.mProgress.PauseIfRequested();

            var cancellationToken = this.mProgress.CancellationToken;
            cancellationToken.ThrowIfCancellationRequested();

            // Items with no matched images make no changes to their previews but are still
            // reported below.
            if (match.HasMatches)
            {
                // Existing previews are removed only when there is something to remove. For
                // example, with RemoveExistingPreviews and a CustomPreviewsCount of 0, this step
                // is skipped and the add still runs.
                if (match.Item.CustomPreviewsCount > 0
                    && this.mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.RemoveExistingPreviews)
                {
                    await this.RemoveItemPreviewsAsync(match).ConfigureAwait(false);
                }

                await this.AddPreviewsToItemAsync(match).ConfigureAwait(false);
            }

            this.mProgress.Report(match);
        }

        private async Task AddPreviewsToItemAsync(ItemPreviewsMatch match)
        {
            // New previews go first only when existing ones are kept and AddNewPreviewsAsLast is
            // false. With RemoveExistingPreviews they always go last, since the old ones have just
            // been deleted.
            var insertAsFirst = !this.mMatchSettings.AddNewPreviewsAsLast
                && this.mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.KeepExistingPreviews;

            try
            {
                AddImagePreviewsResult result = await this.mItemPreviewsManager
                    .AddCustomImagePreviewsAsync(
                    match.Item,
                    match.MatchedImagesFullPaths,
                    ImageStorageMode.LinkOnly,
                    this.mMatchSettings.AutoHideImageFilesAfterAutoAssignedAsPreviews,
                    insertAsFirst ? CustomPreviewInsertPosition.First : CustomPreviewInsertPosition.Last)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Only the first access failure is logged and stored. Any other exception is
                // logged for this item alone, and the run continues with the next item.
                if (ex is WorkspaceAccessException)
                {
                    if (!this.mHasAccessViolations)
                    {
                        this.mHasAccessViolations = true;
                        this.mWorkspaceAccessException = (WorkspaceAccessException)ex;

                        Log.Error(ex, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
                    }
                }
                else
                {
                    Log.Error(ex, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
                }
            }
        }

        private async Task RemoveItemPreviewsAsync(ItemPreviewsMatch match)
        {
            try
            {
                await this.mItemPreviewsManager.DeleteCustomImagePreviewsAsync(
                    match.Item,
                    match.Item.GetImagePreviews())
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Removal failures are logged and swallowed, so the caller still goes on to add
                // the matched images.
                Log.Error(ex, "Error while removing existing previews for " + match.Item.FilePath);
            }
        }
    }
}
