/*
 * Matches image files to items in each given directory and attaches them to those items as custom
 * previews. ExecuteAsync runs on a thread-pool task and picks one matching strategy from the
 * directory mode. It then enumerates items per directory, and for each item the strategy fills an
 * ItemPreviewsMatch that goes to OnItemMatchFinished. That method honours pause and cancellation,
 * may start removing existing previews, and starts an add that is not awaited but is tracked in
 * mPendingAdds. Once all directories are done, the run awaits every tracked add and then throws
 * the stored workspace access exception if one was recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.IO;

using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class ItemPreviewsMatchAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mItemsManager;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly IItemPreviewsMatchSettings mMatchSettings;
		private readonly IEnumerable<DirectoryPath> mDirectories;
		private readonly IPreviewsMatchProgress mProgress;
		/// <summary>
		/// Volatile because add tasks set it on other threads while the enumeration callback reads
		/// it; nothing here resets it.
		/// </summary>
		private volatile bool mHasAccessViolations;
		/// <summary>
		/// Written only together with the flag, by the first add that reports an access exception
		/// while the flag is still false.
		/// </summary>
		private WorkspaceAccessException mWorkspaceAccessException;
		/// <summary>
		/// Appended from the enumeration callback and read after enumeration; each access holds a
		/// lock on the list itself.
		/// </summary>
		private readonly List<Task> mPendingAdds = new List<Task>();


		public ItemPreviewsMatchAction(IFileSystem fileSystem,
		                               IItemPreviewsMatchSettings matchSettings, IItemPreviewsManager previewsManager,
		                               IItemsManager itemsManager, IEnumerable<DirectoryPath> directories,
		                               IPreviewsMatchProgress progress)
		{
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mItemPreviewsManager = previewsManager;
			mMatchSettings = matchSettings;
			mDirectories = directories;
			mProgress = progress;
		}

		public Task ExecuteAsync()
		{
			Analytics.TrackFeature(Analytics.Features.Files_AutoAssignPreviews);

			// The token is also passed to Task.Run, so a token that is already cancelled keeps the
			// body from starting.
			return Task.Run(async () => {
				var matchStrategy = GetMatchStrategy();

				foreach (var directoryPath in mDirectories) {
					var itemDirectoryEnumerator = new MatchPreviewsDirectoryEnumerator(mFileSystem, mItemsManager,
					                                                                   mItemPreviewsManager,
					                                                                   mMatchSettings, directoryPath);

					await itemDirectoryEnumerator.EnumerateItemsAsync(mProgress.CancellationToken,
					                     (item, enumerator) => {
						var match = new ItemPreviewsMatch(item);
						matchStrategy(match, enumerator);
						OnItemMatchFinished(match);
					}).ConfigureAwait(false);
				}

				Task[] pendingAdds;
				lock (mPendingAdds) {
					pendingAdds = mPendingAdds.ToArray();
				}
				// Adds and removals catch their own exceptions, so this await only waits; their
				// failures reach the caller solely through the access flag checked next.
				await Task.WhenAll(pendingAdds).ConfigureAwait(false);

				if (mHasAccessViolations) {
					throw mWorkspaceAccessException;
				}

			}, mProgress.CancellationToken);
		}


		/// <summary>
		/// Direct modes take every image in one directory, while the subdirectory modes first
		/// filter each directory through the folder patterns. For example, ChildDirectories scans
		/// each subdirectory of the item's directory that passes those patterns.
		/// </summary>
		private Action<ItemPreviewsMatch, MatchPreviewsDirectoryEnumerator> GetMatchStrategy()
		{
			if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.CurrentDirectory) {
				return (match, itemDirectoryEnumerator) => MatchImageFiles(match, itemDirectoryEnumerator.EnumerateImageFiles());

			} else if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ParentDirectory) {
				return
					(match, itemDirectoryEnumerator) =>
						MatchImageFiles(match, itemDirectoryEnumerator.ParentDirectoryEnumerator.EnumerateImageFiles());

			} else if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ChildDirectories) {
				return (match, itemDirectoryEnumerator) =>
					MatchImageFilesFromDirectories(match, itemDirectoryEnumerator.SubdirectoriesEnumerators);

			} else if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.DirectoriesInParentDirectory) {
				return (match, itemDirectoryEnumerator) =>
					MatchImageFilesFromDirectories(match, itemDirectoryEnumerator.ParentDirectoryEnumerator
					                                        .SubdirectoriesEnumerators);
			}

			// Called inside Task.Run, so an unknown mode faults the returned task before any
			// directory is enumerated.
			throw new NotSupportedException("DirectoryMode is not supported");
		}
		
		private bool ShouldMatchImagesFromDirectory(MatchPreviewsDirectoryEnumerator directoryEnumerator)
		{
			var includePattern = mMatchSettings.FoldersMatchPattern;
			var excludePattern = mMatchSettings.FoldersExcludePattern;

			// An empty include pattern admits every directory, and a match on the exclude pattern
			// always wins over an include match.
			var shouldInclude = includePattern.IsEmpty || includePattern.IsMatch(directoryEnumerator.DirectoryPath);
			var shouldExclude = !excludePattern.IsEmpty && excludePattern.IsMatch(directoryEnumerator.DirectoryPath);

			return shouldInclude && !shouldExclude;
		}

		private bool IsImageFileMatchedToItem(IBaseItem item, FilePath imageFilePath)
		{
			var includePattern = mMatchSettings.ImageFilesMatchPattern;
			var excludePattern = mMatchSettings.ImageFilesExcludePattern;

			var parentItemFilePath = item.FilePath;

			// The item's own path is passed along, so the patterns can relate an image's name to
			// its item.
			var shouldInclude = includePattern.IsEmpty || includePattern.IsMatch(imageFilePath, parentItemFilePath);
			var shouldExclude = !excludePattern.IsEmpty && excludePattern.IsMatch(imageFilePath, parentItemFilePath);

			return shouldInclude && !shouldExclude;
		}

		private void MatchImageFiles(ItemPreviewsMatch match, IEnumerable<FilePath> imageFilePaths)
		{
			foreach (var imageFilePath in imageFilePaths) {
				if (IsImageFileMatchedToItem(match.Item, imageFilePath)) {
					match.AddMatchedImage(imageFilePath);
				}
			}
		}

		private void MatchImageFilesFromDirectories(ItemPreviewsMatch match,
		                                            IEnumerable<MatchPreviewsDirectoryEnumerator> directoryEnumerators)
		{
			foreach (var directory in directoryEnumerators) {
				if (ShouldMatchImagesFromDirectory(directory)) {
					MatchImageFiles(match, directory.EnumerateImageFiles());
				}
			}
		}

		private void OnItemMatchFinished(ItemPreviewsMatch match)
		{
			// Access errors caught inside the unawaited add calls are surfaced here, so the run
			// fails only when the next item finishes matching. Errors from the last items are thrown
			// once the run has awaited all adds.
			if (mHasAccessViolations) {
				throw mWorkspaceAccessException;
			}

			mProgress.PauseIfRequested();
			mProgress.CancellationToken.ThrowIfCancellationRequested();

			if (match.HasMatches) {
				Task removeTask = null;
				// Existing previews are removed only when the item already has custom previews and
				// the mode is ReplaceExistingPreviews.
				if (match.Item.CustomPreviewsCount > 0 &&
				    mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.ReplaceExistingPreviews) {
					// The add below starts only after this removal has finished.
					removeTask = RemoveItemPreviewsAsync(match);
				}

				// Not awaited here: the item's progress is reported and the next item is matched
				// while the previews are still being added; the run awaits all adds before it ends.
				var addTask = AddPreviewsAfterAsync(removeTask, match);
				lock (mPendingAdds) {
					mPendingAdds.Add(addTask);
				}
			}

			mProgress.Report(match);
		}

		private async Task AddPreviewsAfterAsync(Task removeTask, ItemPreviewsMatch match)
		{
			if (removeTask != null) {
				await removeTask.ConfigureAwait(false);
			}

			await AddPreviewsToItemAsync(match).ConfigureAwait(false);
		}

		private async Task AddPreviewsToItemAsync(ItemPreviewsMatch match)
		{
			try {
				// Both conditions are needed: with AddNewPreviewsBeforeExistingPreviews but
				// AddNewPreviewsAsLast set, the previews are still appended.
				var shouldInsertAsFirst = !mMatchSettings.AddNewPreviewsAsLast &&
				                          mMatchSettings.ExistingPreviewsMode ==
				                          ExistingPreviewsMode.AddNewPreviewsBeforeExistingPreviews;

				await mItemPreviewsManager.AddCustomImagePreviewsAsync(match.Item, match.MatchedImagesFullPaths,
				                                                       ImageStorageMode.Copy, shouldInsertAsFirst)
				                          .ConfigureAwait(false);

				// Reached only if the add succeeded; a failed add skips hiding because it jumps to
				// the catch.
				if (mMatchSettings.AutoHideImageFilesAfterAutoAssignedAsPreviews) {
					await HideImageFilesAsync(match).ConfigureAwait(false);
				}
			} catch (Exception exception) {
				var accessException = exception as WorkspaceAccessException;

				if (accessException != null) {
					// Only the first access exception is stored and logged, and later ones are
					// dropped silently. Any other exception is logged and does not fail the run.
					if (!mHasAccessViolations) {
						mHasAccessViolations = true;
						mWorkspaceAccessException = accessException;

						Log.Error(exception, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
					}
				} else {
					Log.Error(exception, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
				}
			}
		}

		private async Task RemoveItemPreviewsAsync(ItemPreviewsMatch match)
		{
			try {
				await mItemPreviewsManager.DeleteCustomImagePreviewsAsync(match.Item, match.Item.GetImagePreviews())
				                          .ConfigureAwait(false);
			} catch (Exception exception) {
				// A failed removal is only logged, and the add that awaits this task still runs,
				// so new previews are then added next to the old ones.
				Log.Error(exception, "Error while removing existing previews for " + match.Item.FilePath);
			}
		}
		
		private async Task HideImageFilesAsync(ItemPreviewsMatch match)
		{
			// Images that are already hidden are left out, and if none remain, HideItemsAsync is
			// not called.
			var matchedItems = match.MatchedImagesFullPaths.Select(p => mItemsManager.GetItemFor(p))
			                        .Where(i => !i.IsHidden).ToArray();

			if (matchedItems.Length > 0) {
				try {
					var results = await mItemsManager.HideItemsAsync(matchedItems).ConfigureAwait(false);

					// Failures reported per item in the results are logged one by one, while an
					// exception from the call itself is logged once below.
					foreach (var result in results.Where(r => r.IsFailed)) {
						Log.Error(result.Exception, "Error while trying to hide autoassigned image {0}", result.Item.FilePath);
					}
				} catch (Exception exception) {
					Log.Error(exception, "Error while trying to hide autoassigned images");
				}
			}
		}
	}
}
