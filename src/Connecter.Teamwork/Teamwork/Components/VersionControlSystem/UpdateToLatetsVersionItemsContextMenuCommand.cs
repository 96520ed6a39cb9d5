/*
 * Updates items to their latest version from three context menus: a direct item selection, tags
 * and folders. Every path checks the update permission first. The tag and folder paths gather only
 * versioned items, skip empty results, await the bulk warning and then run the action in Silent
 * mode. A direct selection runs at once in Normal mode. All paths share UpdateToLatestVersion,
 * which builds one action with the injected dialog, notification and loading-dialog services.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class UpdateToLatetsVersionItemsContextMenuCommand : VCSContextMenuCommandBase
	{
		private readonly IMessageDialog mMessageDialog;
		private readonly IVersionControlSystem mVersionControlSystem;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

		/// <summary>
		/// Orders this command between setup at 20 and remove at 140 among the sibling commands.
		/// </summary>
		public override double OrderingPriority => 100.0;

		public UpdateToLatetsVersionItemsContextMenuCommand(IMessageDialog messageDialog,
			IVersionControlSystem versionControlSystem,
			IPopupNotificationsQueue popupNotificationsQueue,
			ICataloguedItemsContainer cataloguedItemsContainer,
			ILoadingDialogPresenterService loadingDialogPresenterService)
		{
			mMessageDialog = messageDialog;
			mVersionControlSystem = versionControlSystem;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mCataloguedItemsContainer = cataloguedItemsContainer;
			mLoadingDialogPresenterService = loadingDialogPresenterService;
		}

		/// <summary>
		/// Tags and folders are not inspected for status, so the entry stays enabled even when they
		/// hold no versioned items. The Execute path handles that case.
		/// </summary>
		public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Update to the Latest Version");
		}

		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			// Hidden rather than disabled when the selection fails IsAvailable.
			return IsAvailable(ctx) ? CommandStatus.Enabled("Update to the Latest Version") : CommandStatus.NotAvailable;
		}

		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Update to the Latest Version");
		}

		public override async void Execute(TagsContextMenuCommandContext ctx)
		{
			if (!mVersionControlSystem.HasPermissionsToUpdateToLatetsVersion())
			{
				mMessageDialog.ShowInsufficientPermissionsAync();
				return;
			}
			var selectedItems = GetItemsWithVersionsFromTags(ctx);
			// When a tag yields no versioned items, nothing happens and no warning or notification
			// is shown.
			if (selectedItems.Any())
			{
				// The update runs only when this awaited result is true. ConfigureAwait(false)
				// lets the continuation leave the original context before the action is built.
				var displayWarning = await ShowTooManyAssetsWarningIfNecessaryAsync(selectedItems, mMessageDialog).ConfigureAwait(false);
				if (displayWarning)
				{
					// Bulk paths use Silent mode, while a direct selection uses Normal mode. The
					// mode is passed to the action through its params.
					UpdateToLatestVersion(selectedItems, UpdateToLatetsVersionCommandActionMode.Silent);
				}
			}
		}

		/// <summary>
		/// The direct item selection checks update permission. When permission is missing, it
		/// shows a dialog instead of acting.
		/// </summary>
		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			if (mVersionControlSystem.HasPermissionsToUpdateToLatetsVersion())
			{
				UpdateToLatestVersion(ctx.GetSelectedItems(), UpdateToLatetsVersionCommandActionMode.Normal);
			}
			else
			{
				mMessageDialog.ShowInsufficientPermissionsAync();
			}
		}

		public override async void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			if (!mVersionControlSystem.HasPermissionsToUpdateToLatetsVersion())
			{
				mMessageDialog.ShowInsufficientPermissionsAync();
				return;
			}
			var selectedItems = GetItemsWithVersionsFromFolders(mCataloguedItemsContainer, ctx);
			if (selectedItems.Any())
			{
				var displayWarning = await ShowTooManyAssetsWarningIfNecessaryAsync(selectedItems, mMessageDialog).ConfigureAwait(false);
				if (displayWarning)
				{
					UpdateToLatestVersion(selectedItems, UpdateToLatetsVersionCommandActionMode.Silent);
				}
			}
		}

		bool IsAvailable(ItemsContextMenuCommandContext ctx)
		{
			// Every selected item must have versions. For an empty selection All returns true, so
			// the command is offered.
			return ctx.EnumerateSelectedItems()
				.All(i => TargetsItem(i));
		}

		bool TargetsItem(IBaseItem item)
		{
			return item.HasVersions();
		}

		void UpdateToLatestVersion(IEnumerable<IBaseItem> items, UpdateToLatetsVersionCommandActionMode mode)
		{
			var action = new UpdateToLatetsVersionCommandAction(mMessageDialog, mVersionControlSystem,
				mPopupNotificationsQueue, mLoadingDialogPresenterService, new UpdateToLatetsVersionCommandActionParams(items, mode));

			// Started without being awaited, so the menu handler returns as soon as the update
			// begins.
			action.ExecuteAsync();
		}
	}
}
