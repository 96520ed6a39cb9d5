/*
 * Turns each reported match into running totals and shows them as a three-line message in a
 * loading dialog.
 */
using Connecter.Services;
using System.Linq;
using System.Text;

namespace Connecter.Components.AutoAssignPreviews
{
	public class LoadingDialogPreviewsMatchProgress : PreviewsMatchProgress
	{
		private readonly ILoadingDialog mLoadingDialog;
		private int mAllFilesCount;
		private int mMatchedFilesCount;
		private int mMatchedImagesCount;

		public LoadingDialogPreviewsMatchProgress(ILoadingDialog loadingDialog)
		{
			mLoadingDialog = loadingDialog;
		}

		//methods
		protected override void OnProgressReported(IItemsPreviewsMatch match)
		{
			// Every report counts as one processed file, and matched ones also add their image
			// count. Three reports, two of them matched with 2 and 1 images, give processed 3,
			// matched 2 and images 3.
			mAllFilesCount++;

			if (match.HasMatches)
			{
				mMatchedFilesCount++;
				mMatchedImagesCount += match.MatchedImagesFullPaths.Count();
			}

			mLoadingDialog.UpdateLoadingMessageAsync(BuildLoadingMessage());
		}

		private string BuildLoadingMessage()
		{
			var sb = new StringBuilder();
			sb.AppendFormat($"Processed files: {mAllFilesCount}");
			sb.AppendLine();
			sb.AppendFormat($"Matched files: {mMatchedFilesCount}");
			sb.AppendLine();
			sb.AppendFormat($"Matched images: {mMatchedImagesCount}");

			return sb.ToString();
		}
	}
}
