/*
 * Handles an add or update message about an asset file by running a sequence of actions on the
 * item for that file. The asset's directory is first checked by a containment action, and unless
 * it reports Success the message is dropped. The item is then looked up by path, given the
 * description when one is present, given the listed previews, and assigned to the listed
 * categories. Each step awaits the one before, so they run in this order. The injected managers
 * are stored only to be handed to those action objects.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Integration;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal abstract class AddUpdateMaxMessageHandlerBase<TMessageContent> : MaxMessageHandlerBase<TMessageContent>
		where TMessageContent : AddUpdateMessageContentBase
	{
		private readonly ITagsManager mTagsManager;

		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mItemsManager;
		private readonly ISettingsManager mSettingsManager;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly IRepositoriesManager mRepositoriesManager;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

		protected AddUpdateMaxMessageHandlerBase(
			IFileSystem fileSystem,
			ITagsManager tagsManager,
			IItemsManager itemsManager,
			ISettingsManager settingsManager,
			ICurrentStateService currentStateService,
			IRepositoriesManager repositoriesManager,
			IItemPreviewsManager itemPreviewsManager,
			Services.IMessageDialog messageDialog,
			IPopupNotificationsQueue popupNotificationsQueue)
			: base(messageDialog)
		{
			mTagsManager = tagsManager;
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mSettingsManager = settingsManager;
			mItemPreviewsManager = itemPreviewsManager;
			mRepositoriesManager = repositoriesManager;
			mCurrentStateService = currentStateService;
			mPopupNotificationsQueue = popupNotificationsQueue;
		}

		protected override async Task ProcessMessageContentAsync(TMessageContent content)
		{
			// Only the directory part of the asset path is checked; any result other than Success
			// ends processing with nothing changed.
			DirectoryPath assetDirectory = content.FileFullPath.ToFilePath().DirectoryPath;
			EnsureAssetDirectoryResult ensureAssetDirectoryResult = await EnsureAssetDirectoryIsContainedAsync(assetDirectory).ConfigureAwait(false);
			if (ensureAssetDirectoryResult != EnsureAssetDirectoryResult.Success)
			{
				return;
			}

			// Runs only after the containment check has returned Success.
			IBaseItem item = mItemsManager.GetItemFor(content.FileFullPath)!;

			// A null or empty description leaves the item's current description unchanged.
			if (content.Description.IsNotNullOrEmpty())
			{
				await mItemsManager.SetItemDescriptionAsync(item, content.Description).ConfigureAwait(false);
			}

			await AddPreviewsToItemAsync(item, content).ConfigureAwait(false);

			await AddItemToCategoriesAsync(item, content.Categories, content.RemoveOldCategories).ConfigureAwait(false);
		}

		private async Task AddPreviewsToItemAsync(IBaseItem item, TMessageContent content)
		{
			// Each preview's FullPath becomes a file path, so two previews give a two-element
			// array; the auto-hide and remove-old flags pass through as sent.
			AddPreviewsToItemActionParams addPreviewsToItemActionParams = new(item, content.Previews.Select(p => p.FullPath.ToFilePath()).ToArray(), content.AutoHidePreviews, content.RemoveOldPreviews);
			AddPreviewsToItemAction addPreviewsToItemAction = new(mFileSystem, mMessageDialog, mSettingsManager, mItemPreviewsManager, addPreviewsToItemActionParams);
			await addPreviewsToItemAction.ExecuteAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Protected, so subclasses can reuse it; the flag, fed from RemoveOldCategories, reaches
		/// the action unchanged.
		/// </summary>
		protected async Task AddItemToCategoriesAsync(IBaseItem item, Category[] categories, bool removeFromCategories)
		{
			AddItemToCategoriesAction action = new(mTagsManager, mItemsManager, new AddItemToCategoriesActionParams(item, categories, removeFromCategories));
			await action.ExecuteAsync().ConfigureAwait(false);
		}

		private async Task<EnsureAssetDirectoryResult> EnsureAssetDirectoryIsContainedAsync(DirectoryPath assetDirectory)
		{
			EnsureAssetDirectoryIsContainedAction action = new(mMessageDialog, mCurrentStateService, mRepositoriesManager, mPopupNotificationsQueue, new EnsureAssetDirectoryIsContainedActionParams(assetDirectory));
			return await action.ExecuteAsync().ConfigureAwait(false);
		}
	}
}
