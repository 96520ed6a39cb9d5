/*
 * Removes items from version control from three context menus: a direct item selection, tags and
 * folders. Each entry point checks the remove permission first and shows the
 * insufficient-permissions dialog when it is missing. The tag and folder paths collect only items
 * that have versions, stop on an empty set and ask the bulk warning before acting. Every path ends
 * in RemoveFromVersionControl, which builds one action over the whole set and starts it.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class RemoveFromVersionControlItemsContextMenuCommand : VCSContextMenuCommandBase,

		IRepositoriesContextMenuCommand, ITagsContextMenuCommand, IOrderable
	{
		private readonly IMessageDialog mMessageDialog;
		private readonly IVersionControlSystem mVersionControlSystem;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ICataloguedItemsContainer mCataloguedItemsContainer;

		/// <summary>
		/// Places this command relative to its siblings in the same menu, such as setup at 20 and
		/// update at 100.
		/// </summary>
		public override double OrderingPriority => 140.0;

		public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.VersionControl;

		public RemoveFromVersionControlItemsContextMenuCommand(IMessageDialog messageDialog,
			IVersionControlSystem versionControlSystem,
			IPopupNotificationsQueue popupNotificationsQueue,
			ICataloguedItemsContainer cataloguedItemsContainer)
		{
			mMessageDialog = messageDialog;
			mVersionControlSystem = versionControlSystem;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mCataloguedItemsContainer = cataloguedItemsContainer;
		}

		/// <summary>
		/// Tag and folder menus always show the command enabled, because their contents are only
		/// resolved when it runs.
		/// </summary>
		public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Remove from Version Control");
		}

		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			// For a direct selection, the command is hidden when any selected item lacks versions,
			// as judged by the base class helper.
			return IsAvailable(ctx) ? CommandStatus.Enabled("Remove from Version Control") : CommandStatus.NotAvailable;
		}

		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Remove from Version Control");
		}

		public override async void Execute(TagsContextMenuCommandContext ctx)
		{
			if (!mVersionControlSystem.HasPermissionsToRemoveFromVersionControl())
			{
				mMessageDialog.ShowInsufficientPermissionsAync();
				return;
			}
			var selectedItems = GetItemsWithVersionsFromTags(ctx);
			// A tag that resolves to no versioned items ends the command silently, with no warning
			// and no action.
			if (selectedItems.Any())
			{
				// The removal runs only when the awaited result is true. Because of
				// ConfigureAwait(false), the code after the await may continue off the original
				// synchronization context.
				var displayWarning = await ShowTooManyAssetsWarningIfNecessaryAsync(selectedItems, mMessageDialog).ConfigureAwait(false);
				if (displayWarning)
				{
					RemoveFromVersionControl(selectedItems);
				}
			}
		}

		/// <summary>
		/// The item-selection path skips the bulk warning but checks permissions first, as the tag
		/// and folder paths do.
		/// </summary>
		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			if (mVersionControlSystem.HasPermissionsToRemoveFromVersionControl())
			{
				RemoveFromVersionControl(ctx.GetSelectedItems());
			}
			else
			{
				mMessageDialog.ShowInsufficientPermissionsAync();
			}
		}

		public override async void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			if (!mVersionControlSystem.HasPermissionsToRemoveFromVersionControl())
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
					RemoveFromVersionControl(selectedItems);
				}
			}
		}

		/// <summary>
		/// Inverts the base class test, so a mixed selection of versioned and unversioned items
		/// makes the command unavailable.
		/// </summary>
		private bool IsAvailable(ItemsContextMenuCommandContext ctx)
		{
			return !HasItemsWithoutVersions(ctx);
		}

		void RemoveFromVersionControl(IEnumerable<IBaseItem> items)
		{
			var action = new RemoveFromVersionControlContextMenuAction(mMessageDialog, mVersionControlSystem,
				mPopupNotificationsQueue, new RemoveFromVersionControlContextMenuActionParams(items));

			// The task is not awaited, so Execute returns as soon as the action starts, without
			// waiting for removal to finish.
			action.ExecuteAsync();
		}
	}
}
