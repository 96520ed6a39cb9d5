/*
 * Enumerates images from the item's own directory enumerator with the strategy's options and
 * matches each batch; deeper files come in only when those options include subfolders.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	internal class SameDirectoryMatchStrategy :
		MatchStrategyBase
	{
		public SameDirectoryMatchStrategy(IImageFilesToItemMatchStrategy matchStrategy)
			: base(matchStrategy)
		{
		}

		public override void Match(
			ItemPreviewsMatch match, 
			MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator)
		{
			previewsDirectoryEnumerator.EnumerateImageFiles(
				mMatchStrategy.ImagesEnumerationOptions,
				filePaths =>
				{
					MatchImageFiles(match, filePaths);
				});
		}
	}
}
