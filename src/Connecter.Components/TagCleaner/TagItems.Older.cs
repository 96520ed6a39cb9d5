/*
 * A developer tool that, once confirmed, removes every tag in the root container and its
 * descendants from the items carrying it. Run awaits this work on a thread-pool task behind a
 * loading dialog. If any step throws, it ends that dialog with an error status.
 */
using Connecter.Extensibility;
using System.ComponentModel.Composition;
using Connecter.Model;
using System.Threading.Tasks;
using System.Linq;
using Connecter.Services;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Components.TagCleaner
{
	/// <summary>
	/// Removes all Items in categories.
	/// </summary>
	class TagItems : ToolPluginBase
	{
		private readonly IItemsManager mItemsManager;
		private readonly IRootTagsContainer mTagsContainer;
		private readonly IMessageDialog mMessageDialog;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

		[ImportingConstructor]
		public TagItems (IItemsManager itemsManager, IRootTagsContainer tagsContainer, IMessageDialog messageDialog, ILoadingDialogPresenterService loadingDialogPresenter)
			: base("(DEV) Tag Items Cleaner")
		{
			mItemsManager = itemsManager;
			mTagsContainer = tagsContainer;
			mMessageDialog = messageDialog;
			mLoadingDialogPresenter = loadingDialogPresenter;
		}

		public async override void Run()
		{
			// Called without extra options; any answer other than Yes ends Run with nothing
			// changed.
			var result = mMessageDialog.ShowQuestion(
      "Remove all Items from categories?",
      "Yes",
      "No");
			if (result == MessageDialogResult.Yes)
			{
				// Show loading dialog
				var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Working...");

				try
				{
					// Remove on background thread
					await RemoveCategoriesAsync();

					loadingDialog.StopLoading();
				}
				catch (System.Exception e)
				{
					Log.Error(e, "Error while removing item from categories");
					loadingDialog.StopLoading("Error while removing item from categories", LoadingDialogStatusMessage.Error);
				}
			}
		}

		private Task RemoveCategoriesAsync()
		{
			return Task.Run(async () =>
			{
				// DescendantsAndSelf is copied with ToArray, so the walk covers a fixed set of
				// tags. Each tag's own tagged items are untagged from it, one tag at a time, and a
				// failure skips the remaining tags.
				foreach (var tag in mTagsContainer.DescendantsAndSelf().ToArray())
				{
					await mItemsManager.UntagItemsAsync(tag.GetTaggedItems(), tag).ConfigureAwait(false);
				}
			});
		}
	}
}
