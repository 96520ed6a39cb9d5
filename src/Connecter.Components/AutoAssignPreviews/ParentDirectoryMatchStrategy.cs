/*
 * Starts at the parent directory enumerator and climbs MaxLevel minus one more levels, stopping
 * early at the top, then enumerates images from there. For example, MaxLevel 3 starts three
 * directories above the item's directory, and MaxLevel 1 or less starts at the parent.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class ParentDirectoryMatchStrategy :
		MatchStrategyBase
	{
		public ParentDirectoryMatchStrategy(IImageFilesToItemMatchStrategy matchStrategy)
			: base(matchStrategy)
		{
		}

		public override void Match(
			ItemPreviewsMatch match, 
			MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator)
		{
			var dir = previewsDirectoryEnumerator.ParentDirectoryEnumerator;
			if (mMatchStrategy.ImagesEnumerationOptions.MaxLevel > 1)
			{
				for (int i = 1; i < mMatchStrategy.ImagesEnumerationOptions.MaxLevel; i++)
				{
					var parentDir = dir.ParentDirectoryEnumerator;
					if (parentDir == null)
					{
						break;
					}
					dir = parentDir;
				}
			}
			dir.EnumerateImageFiles(
				mMatchStrategy.ImagesEnumerationOptions,
				filePaths =>
				{
					MatchImageFiles(match, filePaths);
				});
		}
	}
}
