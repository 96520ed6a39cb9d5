/*
 * Assigns image files found on disk as linked custom previews of items. ExecuteAsync runs on the
 * thread pool and walks each directory in turn with a MatchPreviewsDirectoryEnumerator. For each
 * item it builds an ItemPreviewsMatch, fills it using a strategy chosen from DirectoryMode, and
 * then stores the matched images through OnItemMatchFinished. That step can replace existing
 * previews and hide the image files, and it reports progress. The first WorkspaceAccessException
 * is kept and rethrown at the next item, which aborts the run, while other errors are logged and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Tools;

namespace Connecter.Model.Tools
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
		/// This flag is set together with mWorkspaceAccessException in AddPreviewsToItemAsync and
		/// is read in OnItemMatchFinished.
		/// </summary>
		private volatile bool mHasAccessViolations;
		private WorkspaceAccessException mWorkspaceAccessException;

		public ItemPreviewsMatchAction(
			IFileSystem fileSystem,
			IItemPreviewsMatchSettings matchSettings,
			IItemPreviewsManager previewsManager,
			IItemsManager itemsManager,
			IEnumerable<DirectoryPath> directories,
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
			// The token is passed to Task.Run, so a run cancelled before it starts never executes,
			// and directories are processed one after another.
			return Task.Run(
				async () =>
				{
					// The strategy is chosen once per run, and an unsupported mode throws inside
					// the task, so the returned task faults.
					var matchStrategy = GetMatchStrategy();
					foreach (var directory in mDirectories)
					{
						var itemDirectoryEnumerator = new MatchPreviewsDirectoryEnumerator(
							mFileSystem,
							mItemsManager,
							mItemPreviewsManager,
							mMatchSettings,
							directory);
						await itemDirectoryEnumerator.EnumerateItemsAsync(
							mProgress.CancellationToken,
							(item, directoryEnumerator) =>
							{
								var match = new ItemPreviewsMatch(item);
								matchStrategy(match, directoryEnumerator);
								OnItemMatchFinished(match);
							}).ConfigureAwait(false);
					}
				}, mProgress.CancellationToken);
		}

		/// <summary>
		/// ItemDirectory and ParentDirectory match images in a single directory. ItemDirectories
		/// and ParentDirectories match images in the subdirectories, filtered by the folder
		/// patterns.
		/// </summary>
		private Action<ItemPreviewsMatch, MatchPreviewsDirectoryEnumerator> GetMatchStrategy()
		{
			if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ItemDirectory)
			{
				return (match, itemDirectoryEnumerator) => MatchImageFiles(match, itemDirectoryEnumerator.EnumerateImageFiles());
			}
			if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ParentDirectory)
			{
				return (match, itemDirectoryEnumerator) => MatchImageFiles(match, itemDirectoryEnumerator.ParentDirectoryEnumerator.EnumerateImageFiles());
			}
			if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ItemDirectories)
			{
				return (match, itemDirectoryEnumerator) => MatchImageFilesFromDirectories(match, itemDirectoryEnumerator.SubdirectoriesEnumerators);
			}
			if (mMatchSettings.DirectoryMode == ItemPreviewMatchDirectoryMode.ParentDirectories)
			{
				return (match, itemDirectoryEnumerator) => MatchImageFilesFromDirectories(match, itemDirectoryEnumerator.ParentDirectoryEnumerator.SubdirectoriesEnumerators);
			}
			throw new NotSupportedException("DirectoryMode is not supported");
		}

		private bool ShouldMatchImagesFromDirectory(MatchPreviewsDirectoryEnumerator directoryEnumerator)
		{
			var matchPattern = mMatchSettings.FoldersMatchPattern;
			var excludePattern = mMatchSettings.FoldersExcludePattern;

			// An empty match pattern admits every folder, an empty exclude pattern excludes none,
			// and exclusion wins when both apply.
			var shouldMatch = matchPattern.IsEmpty || matchPattern.IsMatch(directoryEnumerator.DirectoryPath);
			var shouldExclude = !excludePattern.IsEmpty && excludePattern.IsMatch(directoryEnumerator.DirectoryPath);

			return shouldMatch && !shouldExclude;
		}

		private bool IsImageFileMatchedToItem(IBaseItem item, FilePath imageFilePath)
		{
			var matchPattern = mMatchSettings.ImageFilesMatchPattern;
			var excludePattern = mMatchSettings.ImageFilesExcludePattern;

			var itemFilePath = item.FilePath;

			// This follows the same rule as folders, but the patterns receive both the image path
			// and the item path, so a pattern can relate the two.
			var shouldMatch = matchPattern.IsEmpty || matchPattern.IsMatch(imageFilePath, itemFilePath);
			var shouldExclude = !excludePattern.IsEmpty && excludePattern.IsMatch(imageFilePath, itemFilePath);

			return shouldMatch && !shouldExclude;
		}

		private void MatchImageFiles(ItemPreviewsMatch match, IEnumerable<FilePath> imageFilePaths)
		{
			foreach (var imageFilePath in imageFilePaths)
			{
				if (IsImageFileMatchedToItem(match.Item, imageFilePath))
				{
					match.AddMatchedImage(imageFilePath);
				}
			}
		}

		private void MatchImageFilesFromDirectories(ItemPreviewsMatch match, IEnumerable<MatchPreviewsDirectoryEnumerator> directoryEnumerators)
		{
			foreach (var itemDirectory in directoryEnumerators)
			{
				if (ShouldMatchImagesFromDirectory(itemDirectory))
				{
					MatchImageFiles(match, itemDirectory.EnumerateImageFiles());
				}
			}
		}

		private void OnItemMatchFinished(ItemPreviewsMatch match)
		{
			if (mHasAccessViolations)
			{
				// This rethrows the first access exception recorded for an earlier item. That
				// aborts the enumeration and faults the task, and the current match is not
				// reported.
				throw mWorkspaceAccessException;
			}

			mProgress.PauseIfRequested();
			// Cancellation is checked after PauseIfRequested returns, so a cancel requested while
			// paused stops the run here.
			mProgress.CancellationToken.ThrowIfCancellationRequested();

			if (match.HasMatches)
			{
				if (match.Item.CustomPreviewsCount > 0 && mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.Replace)
				{
					// Blocking is used because the per-item callback is a synchronous Action.
					// Existing previews are removed only in Replace mode and only when the item
					// already has custom previews.
					RemoveItemPreviewsAsync(match).GetAwaiter().GetResult();
				}
				AddPreviewsToItemAsync(match).GetAwaiter().GetResult();
			}
			mProgress.Report(match);
		}

		private async Task AddPreviewsToItemAsync(ItemPreviewsMatch match)
		{
			try
			{
				// New previews are placed first only in Keep mode with AddNewPreviewsAsLast off,
				// and they are otherwise appended.
				var newPreviewsFirst = !mMatchSettings.AddNewPreviewsAsLast &&
										mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.Keep;

				await mItemPreviewsManager.AddCustomImagePreviewsAsync(
					match.Item,
					match.MatchedImagesFullPaths,
					ImageStorageMode.Link,
					newPreviewsFirst)
					.ConfigureAwait(false);

				// Hiding runs only after the add call completes, because an exception from the add
				// skips it.
				if (mMatchSettings.AutoHideImageFilesAfterAutoAssignedAsPreviews)
				{
					await HideImageFilesAsync(match).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				if (e is WorkspaceAccessException)
				{
					// Only the first access exception is stored and logged, and later ones are
					// swallowed without logging.
					if (!mHasAccessViolations)
					{
						mHasAccessViolations = true;
						mWorkspaceAccessException = (WorkspaceAccessException)e;
						Log.Error(e, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
					}
				}
				else
				{
					Log.Error(e, "Error while Auto-Assigning previews for {0}", match.Item.FilePath);
				}
			}
		}

		private async Task RemoveItemPreviewsAsync(ItemPreviewsMatch match)
		{
			try
			{
				await mItemPreviewsManager.DeleteCustomImagePreviewsAsync(match.Item, match.Item.GetImagePreviews()).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// A failed removal is only logged, and the caller still goes on to add the new
				// previews.
				Log.Error(e, "Error while removing existing previews for " + match.Item.FilePath);
			}
		}

		private async Task HideImageFilesAsync(ItemPreviewsMatch match)
		{
			try
			{
				// Items already hidden are skipped, and when none remain no hide call is made.
				var itemsForPreviews = match.MatchedImagesFullPaths.Select(p => mItemsManager.GetItemFor(p)).Where(i => !i.IsHidden).ToArray();
				if (itemsForPreviews.Length > 0)
				{
					var hideCommandResults = await mItemsManager.HideItemsAsync(itemsForPreviews).ConfigureAwait(false);
					// Per-item hide failures come back as results rather than exceptions and are
					// logged one by one.
					foreach (var result in hideCommandResults.Where(r => r.IsFailed))
					{
						Log.Error(result.Exception, "Error while trying to hide autoassigned image {0}", result.Item.FilePath);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while trying to hide autoassigned images");
			}
		}
	}
}
