/*
 * Base for strategies that choose which directories' images to compare with an item. Subclasses
 * pass enumerated image paths to MatchImageFiles, which asks the shared
 * IImageFilesToItemMatchStrategy about each path and records matches on the ItemPreviewsMatch.
 * MatchImageFilesFromDirectories adds folder filtering before enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	internal abstract class MatchStrategyBase : IMatchStrategy
	{
		protected readonly IImageFilesToItemMatchStrategy mMatchStrategy;

		public MatchStrategyBase(IImageFilesToItemMatchStrategy matchStrategy)
		{
			this.mMatchStrategy = matchStrategy;
		}
		
		public abstract void Match(
			ItemPreviewsMatch match,
			MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator);

		#region Protected implementation

		protected void MatchImageFiles(
			ItemPreviewsMatch match,
			IEnumerable<FilePath> imageFilePaths)
		{
			// Skips the item's own file so an item is never recorded as its own preview.
			var fetchedImages = imageFilePaths.Where(p => p != match.Item.FilePath);
			foreach (var imagePath in fetchedImages)
			{
				var isMatch = mMatchStrategy.IsImageFileMatchedToItem(match.Item, imagePath);
				if (isMatch)
				{
					match.AddMatchedImage(imagePath);
				}
			}
		}

		protected void MatchImageFilesFromDirectories(
			ItemPreviewsMatch match,
			IEnumerable<MatchPreviewsDirectoryEnumerator> directoryEnumerators)
		{
			foreach (var dirEnumerator in directoryEnumerators)
			{
				// Rejected folders are skipped without being enumerated; included ones use the
				// strategy's enumeration options.
				if (!mMatchStrategy.ShouldIncludeFolder(dirEnumerator.DirectoryPath))
				{
					continue;
				}

				dirEnumerator.EnumerateImageFiles(
					mMatchStrategy.ImagesEnumerationOptions,
					filePaths => MatchImageFiles(match, filePaths));
			}
		}

		#endregion // Protected implementation
	}
}
