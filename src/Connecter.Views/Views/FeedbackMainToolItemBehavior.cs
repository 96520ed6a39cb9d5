/*
 * Feedback tool behaviour for a whole item: it shows the item's info, loads a full-size preview of
 * the file the current feedback context resolves for the target, and decides what happens when the
 * context changes. Everything it uses (dialogs, item types, preview generation, the image, the
 * loading flag) is reached through the tool window passed in, and the constructor already calls
 * ItemInfoViewModel, so the window must have these ready. The window is called back through
 * LoadImage and TrySwitchTool.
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
	#region Class: FeedbackMainToolItemBehavior

	public class FeedbackMainToolItemBehavior : IFeedbackMainToolBehavior
	{
		#region Private Properties

		private readonly FeedbackMainToolWindow mToolWindow;
		private readonly IBaseItem mItem;

		private IMessageDialog MessageDialog { get { return mToolWindow.MessageDialog; } }
		private IItemTypeSystem ItemTypeSystem { get { return mToolWindow.ItemTypeSystem; } }
		private IPreviewsGenerator PreviewsGenerator { get { return mToolWindow.PreviewsGenerator; } }

		#endregion Private Properties

		#region Public Properties

		public FeedbackTarget Target { get; private set; }

		#endregion Public Properties

		#region Constructor / Destructor

		public FeedbackMainToolItemBehavior(FeedbackMainToolWindow toolWindow, FeedbackTarget target)
		{
			mToolWindow = toolWindow;
			Target = target;
			mItem = Target.Item;
			
			mToolWindow.ItemInfoViewModel.ShowInfo(ItemTypeSystem, mItem);
		}

		#endregion Constructor / Destructor

		#region Public Methods

		/// <summary>
		/// Markups are allowed once an image is shown. Otherwise a non-image item offers the user
		/// to add a visual context from another asset, and the answer is whether one was added; a
		/// cancelled dialog, or an image item with no image shown, gives false.
		/// </summary>
		public async Task<bool> CanChangeMarkupTypeAsync()
		{
			if(mToolWindow.Image.Source != null) {
				return true;
			}

			if (ItemTypeSystem.IsImage(mItem) == false) {
				MessageDialogResult result = await MessageDialog.ShowInfoAsync("This asset has no visual context. To use markups, you can\nadd a visual context from another asset.", "Browse to add Context", "Cancel");

				if (Equals(result, MessageDialogResult.Yes)) {
					bool hasAddedContext = await mToolWindow.Drawing.FeedbackContextsMainViewModel.AddContextFromAnotherAssetAsync();

					return hasAddedContext;
				}
			}

			return false;
		}

		public async Task LoadImageAsync(IFeedbackContext currentContext, CancellationToken cancellation)
		{
			// IsLoading is reset in finally, so it clears even when preview generation throws or
			// the token cancels. An empty target path leaves the image unchanged and shows no
			// friendly state.
			mToolWindow.IsLoading = true;

			try {
				FilePath filePath = currentContext.ContextSource.GetTargetFilePath(Target);

				if (filePath.IsNotNullOrEmpty()) {
					GeneratePreviewResult previewResult = await PreviewsGenerator.GenerateFullSizePreviewForAsync(filePath, cancellation);

					if (previewResult.IsSuccessful) {
						mToolWindow.Image.Source = previewResult.Bitmap;
					}
					else {
						mToolWindow.FriendlyStateViewModel.Show(mToolWindow.ItemTypeSystem.GetItemType(filePath.FileExtension).IconID, "Preview is not available");
					}
				}
			}
			finally {
				mToolWindow.IsLoading = false;
			}
		}

		public void HandleCurrentContextChanged(IFeedbackContext feedbackContext)
		{
			// Entity always reloads. ExternalImage reloads only when the target's file there is
			// an image. Every other type switches tool.
			if (Equals(feedbackContext.Type, FeedbackContextType.Entity)) {
				mToolWindow.LoadImage();
				return;
			}

			if (Equals(feedbackContext.Type, FeedbackContextType.ExternalImage)) {
				if (ItemTypeSystem.IsImage(feedbackContext.ContextSource.GetTargetFileName(Target).Extension) == false) {
					mToolWindow.TrySwitchTool();
					return;
				}

				mToolWindow.LoadImage();
				return;
			}

			mToolWindow.TrySwitchTool();
		}

		#endregion Public Methods
	}

	#endregion Class: FeedbackMainToolItemBehavior
}
