/*
 * Matches images from each subdirectory enumerator of the item's directory, with folder filtering
 * and depth handled by MatchImageFilesFromDirectories.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class SubdirectoriesMatchStrategy :
		MatchStrategyBase
	{
		public SubdirectoriesMatchStrategy(IImageFilesToItemMatchStrategy matchStrategy)
			: base(matchStrategy)
		{
		}

		public override void Match(
			ItemPreviewsMatch match,
			MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator)
		{
			MatchImageFilesFromDirectories(match, previewsDirectoryEnumerator.SubdirectoriesEnumerators);
		}
	}
}
