/*
 * Feedback tool behaviour for one item version: unlike the item behaviour it always previews the
 * target's VersionFilePath, whatever the current context points at, and shows info from that
 * file's name. Markups are allowed only once an image is shown, and every context change simply
 * reloads the image through the tool window.
 */
using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Views
{
	#region Class: FeedbackMainToolItemVersionBehavior

	public class FeedbackMainToolItemVersionBehavior : IFeedbackMainToolBehavior
	{
		#region Private Properties

		private readonly FeedbackMainToolWindow mToolWindow;

		private IItemTypeSystem ItemTypeSystem { get { return mToolWindow.ItemTypeSystem; } }
		private IPreviewsGenerator PreviewsGenerator { get { return mToolWindow.PreviewsGenerator; } }

		#endregion Private Properties

		#region Public Properties

		public FeedbackTarget Target { get; private set; }
		private FilePath VersionFilePath { get { return Target.VersionFilePath; } }

		#endregion Public Properties

		#region Constructor / Destructor

		public FeedbackMainToolItemVersionBehavior(FeedbackMainToolWindow toolWindow, FeedbackTarget target)
		{
			mToolWindow = toolWindow;
			Target = target;

			mToolWindow.ItemInfoViewModel.ShowInfo(ItemTypeSystem, VersionFilePath.FileName);
		}

		#endregion Constructor / Destructor

		#region Public Methods

		public async Task<bool> CanChangeMarkupTypeAsync()
		{
			if (mToolWindow.Image.Source == null) {
				return false;
			}

			return true;
		}

		public async Task LoadImageAsync(IFeedbackContext currentContext, CancellationToken cancellation)
		{
			mToolWindow.IsLoading = true;

			try {
				// An empty version path skips loading entirely; the finally block still clears
				// IsLoading on failure or cancellation.
				if (VersionFilePath.IsNotNullOrEmpty()) {
					GeneratePreviewResult previewResult = await PreviewsGenerator.GenerateFullSizePreviewForAsync(VersionFilePath, cancellation);

					if (previewResult.IsSuccessful) {
						mToolWindow.Image.Source = previewResult.Bitmap;
					}
					else {
						ShowPreviewNotAvailableFriendlyState(currentContext);
					}
				}
			}
			finally {
				mToolWindow.IsLoading = false;
			}
		}

		public void HandleCurrentContextChanged(IFeedbackContext feedbackContext)
		{
			mToolWindow.LoadImage();
		}

		#endregion Public Methods
		
		#region Private Methods

		/// <summary>
		/// The icon comes from the type of the file the context resolves for the target, not from
		/// the version file whose preview failed.
		/// </summary>
		private void ShowPreviewNotAvailableFriendlyState(IFeedbackContext currentContext)
		{
			mToolWindow.FriendlyStateViewModel.Show(mToolWindow.ItemTypeSystem.GetItemType(currentContext.ContextSource.GetTargetFileName(Target).Extension).IconID, "Preview is not available");
		}

		#endregion Private Methods
	}

	#endregion Class: FeedbackMainToolItemVersionBehavior
}
