/*
 * Decides which item files and image files are compared, and whether an image is a preview of an
 * item, using token sequences produced by the filename analyzer. Per item,
 * FindPreviewsMatchPatternPairForItem picks the first pattern pair whose items filter accepts the
 * item's file name tokens. MatchForItemStarted stores those tokens, a comparer built from an
 * item-adjusted previews filter, and per-level folder filters. IsImageFileMatchedToItem then reads
 * that state, so it must follow MatchForItemStarted for the same item. Folder checks depend on the
 * directory mode and compare each folder name on the image's path against the matching folder
 * level's filter.
 */
using Connecter.Components.FilenameAnalizer;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class ImageFilesToItemMatchStrategy_v2 :
		IImageFilesToItemMatchStrategy
	{
		private readonly IFilenameAnalizer mFilenameAnalizer;
		private readonly IItemPreviewsMatchSettings_v2 mMatchSettings;
		/// <summary>
		/// Tokens of the current item's file name, set by MatchForItemStarted and passed to every
		/// comparer as the item side.
		/// </summary>
		private IReadOnlyList<Token> mItemTokenSequence;
		private ItemToPreviewTokenSequenceComparer mPreviewSequenceMatcher;
		/// <summary>
		/// Starts empty so IsFolderFiltered rejects nothing until an item has been started.
		/// </summary>
		private IReadOnlyList<AutoAssignFolderLevelData> mFolderLevelDataList =
			ImmutableArray<AutoAssignFolderLevelData>.Empty;
		private AutoAssignFilenameAnalizerOptions mAutoAssignFilenameAnalizerOptions;
		private AutoAssignFilenameAnalizerOptions mAutoAssignFilenameAnalizerOptionsForFolder;

		public ImageFilesToItemMatchStrategy_v2(
			IFilenameAnalizer filenameAnalizer,
			IItemPreviewsMatchSettings_v2 settings)
		{
			this.mFilenameAnalizer = filenameAnalizer;
			this.mMatchSettings = settings;
		}

		/// <summary>
		/// For Subdirectories and ParentDirectory, depth is the deepest Level over all pairs'
		/// folder data; for example, levels 1 and 3 give WithSubfolders(3), and no folder data
		/// gives OneLevel.
		/// </summary>
		public ImagesEnumerationOptions ImagesEnumerationOptions
		{
			get
			{
				switch (mMatchSettings.DirectoryMode)
				{
					case ItemPreviewMatchDirectoryMode.Subdirectories:
					case ItemPreviewMatchDirectoryMode.ParentDirectory:
						var folderLevelDatas =
							mMatchSettings.MatchPatternPairs.SelectMany(p => p.FolderLevelDataList);
						if (folderLevelDatas.Any())
						{
							var maxLevel = folderLevelDatas.Max(d => d.Level);
							return ImagesEnumerationOptions.WithSubfolders(maxLevel);
						}
						return ImagesEnumerationOptions.OneLevel;

					case ItemPreviewMatchDirectoryMode.SameLevelDirectories:
						return ImagesEnumerationOptions.OneLevel;

					// SameDirectory and any other mode enumerate only the current level.
					default:
						return ImagesEnumerationOptions.CurrentLevelOnly;
				}
			}
		}

		/// <summary>
		/// An empty include pattern admits every folder and an empty exclude pattern excludes none;
		/// passesExclude being true means the folder is rejected.
		/// </summary>
		public bool ShouldIncludeFolder(DirectoryPath directoryPath)
		{
			var foldersMatchPattern = mMatchSettings.FoldersMatchPattern;
			var foldersExcludePattern = mMatchSettings.FoldersExcludePattern;
			var passesInclude =
				foldersMatchPattern.IsEmpty || foldersMatchPattern.IsMatch(directoryPath);
			var passesExclude =
				!foldersExcludePattern.IsEmpty && foldersExcludePattern.IsMatch(directoryPath);

			return passesInclude && !passesExclude;
		}

		/// <summary>
		/// True exactly when some pattern pair's items filter accepts this file, the same search
		/// MatchForItemStarted relies on.
		/// </summary>
		public bool ShouldIncludeFile(FilePath filePath)
		{
			var tuple = FindPreviewsMatchPatternPairForItem(filePath);

			return tuple != null;
		}

		/// <summary>
		/// Precondition: the item must pass ShouldIncludeFile, otherwise tuple is null and reading
		/// Item2 throws a NullReferenceException.
		/// </summary>
		public void MatchForItemStarted(IBaseItem item)
		{
			var tuple = FindPreviewsMatchPatternPairForItem(item.FilePath);
			var patternPair = tuple.Item2;
			mItemTokenSequence = tuple.Item1;

			// AdjustEntries runs on the result of Clone rather than on patternPair.PreviewsFilter,
			// and the adjusted filter serves every image checked for this item.
			var clonedFilter = patternPair.PreviewsFilter.Clone();
			clonedFilter.AdjustEntries(mItemTokenSequence);
			mPreviewSequenceMatcher = new ItemToPreviewTokenSequenceComparer(clonedFilter);

			var clonedFolderLevelDataList = patternPair.FolderLevelDataList.Clone();
			mFolderLevelDataList = clonedFolderLevelDataList;

			// Each folder level's filter is adjusted with the same item tokens that
			// IsImageFilteredByFolder later compares against.
			foreach (var folderLevelData in clonedFolderLevelDataList)
			{
				folderLevelData.PreviewsFilter.AdjustEntries(mItemTokenSequence);
			}
			mAutoAssignFilenameAnalizerOptions = patternPair.AutoAssignFilenameAnalizerOptions;
			mAutoAssignFilenameAnalizerOptionsForFolder =
				patternPair.AutoAssignFilenameAnalizerOptionsForFolder;
		}

		/// <summary>
		/// The folder check runs first; only then is the image name tokenized with the chosen
		/// pair's preview options and compared.
		/// </summary>
		public bool IsImageFileMatchedToItem(IBaseItem item, FilePath imageFilePath)
		{
			if (IsFolderFiltered(item.FilePath, imageFilePath))
			{
				return false;
			}

			var imageTokenSequence =
				mFilenameAnalizer.Analize(
					imageFilePath.FileName,
					mAutoAssignFilenameAnalizerOptions.PreviewFilenameOptions);

			return mPreviewSequenceMatcher.CanUseAsPreview(mItemTokenSequence, imageTokenSequence);
		}

		/// <summary>
		/// Returns true to reject the image. With no folder-level data it rejects nothing, whatever
		/// the directory mode, and an unrecognized mode rejects everything.
		/// </summary>
		private bool IsFolderFiltered(FilePath itemFilePath, FilePath imageFilePath)
		{
			if (mFolderLevelDataList.IsEmpty())
			{
				return false;
			}

			switch (mMatchSettings.DirectoryMode)
			{
				case ItemPreviewMatchDirectoryMode.SameDirectory:
					return !itemFilePath.IsFromSameDirectoryAs(imageFilePath);

				case ItemPreviewMatchDirectoryMode.Subdirectories:
					// Without a shared ancestor the image is rejected; otherwise the folder names
					// from that ancestor down to the image's directory are checked level by level.
					var parentDir = itemFilePath.GetCommonParentDirectoryWith(imageFilePath);
					if (parentDir.IsNullOrEmpty())
					{
						return true;
					}
					var namesInSubPath =
						parentDir.GetDirectoryNamesInChildSubPath(imageFilePath.DirectoryPath);

					return IsImageFilteredByFolder(namesInSubPath);

				// The item and image directories must have the same parent, and only the first
				// folder level's filter is applied to the image directory's name.
				case ItemPreviewMatchDirectoryMode.SameLevelDirectories:
					var itemParentPath = itemFilePath.DirectoryPath.Parent;
					var imageParentPath = imageFilePath.DirectoryPath.Parent;
					if (itemParentPath == null || imageParentPath == null)
					{
						return true;
					}
					if (itemParentPath != imageParentPath)
					{
						return true;
					}

					var tokenSequence = mFilenameAnalizer.Analize(
						imageFilePath.DirectoryPath.Name,
						mAutoAssignFilenameAnalizerOptionsForFolder.PreviewFilenameOptions);

					var parentMatcher = new ItemToPreviewTokenSequenceComparer(
						mFolderLevelDataList.First().PreviewsFilter);

					var success = parentMatcher.CanUseAsPreview(
						mItemTokenSequence,
						tokenSequence);

					return !success;

				// Uses the names from the image directory down to the item directory, including
				// the image directory's own name.
				case ItemPreviewMatchDirectoryMode.ParentDirectory:
					var itemPath = itemFilePath.DirectoryPath;
					var imagePath = imageFilePath.DirectoryPath;
					var allNamesInSubPath =
						imagePath.GetDirectoryNamesInSubPathToChildIncludingThisDirectoryName(itemPath);

					return IsImageFilteredByFolder(allNamesInSubPath);
			}

			return true;
		}

		/// <summary>
		/// The path must be exactly as deep as the configured folder levels; for example, two
		/// levels against a three-folder path rejects at once. Name i is tokenized and checked
		/// against level i, and the first failure rejects.
		/// </summary>
		private bool IsImageFilteredByFolder(IReadOnlyList<string> allNamesInSubPath)
		{
			if (allNamesInSubPath.Count != mFolderLevelDataList.Count)
			{
				return true;
			}
			for (int i = 0; i < allNamesInSubPath.Count; i++)
			{
				if (i < mFolderLevelDataList.Count)
				{
					var currentNameInPath = allNamesInSubPath[i];
					var currFolderPair = mFolderLevelDataList[i];
					var tokenSequence =
						mFilenameAnalizer.Analize(
							currentNameInPath,
							mAutoAssignFilenameAnalizerOptionsForFolder.PreviewFilenameOptions);

					var parentMatcher =
						new ItemToPreviewTokenSequenceComparer(currFolderPair.PreviewsFilter);

					var success =
						parentMatcher.CanUseAsPreview(
							mItemTokenSequence,
							tokenSequence);
					if (!success) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Pairs are tried in settings order and the first accepting pair wins. Each pair tokenizes
		/// with its own asset options, so the returned tokens belong to that pair; null means none
		/// accepted.
		/// </summary>
		private Tuple<IReadOnlyList<Token>, PreviewsMatchPatternPair_v2> FindPreviewsMatchPatternPairForItem(
			FilePath filePath)
		{
			foreach (var patternPair in mMatchSettings.MatchPatternPairs)
			{
				var tokenSequence =
					mFilenameAnalizer.Analize(
						filePath.FileName,
						patternPair.AutoAssignFilenameAnalizerOptions.AssetFilenameOptions);

				if (patternPair.ItemsFilter.PassesFilter(tokenSequence))
				{
					return Tuple.Create(tokenSequence, patternPair);
				}
			}

			return null;
		}
	}
}
