/*
 * Removes image previews from several items at once and makes the removal undoable. ExecuteAsync
 * runs the removals concurrently, turns their results into undo data, registers itself with the
 * undo manager and then shows a notification whose button triggers undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Items.ItemPreviews
{
	internal class RemoveImagePreviewsFromItemsAction : RemoveImagePreviewsActionBase
	{
		private readonly IUndoManager mUndoManager;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly IEnumerable<RemovePreviewsFromItemParams> mParams;

		public RemoveImagePreviewsFromItemsAction( IFileSystem fileSystem, IUndoManager undoManager,
			IItemsManager itemsManager, IItemPreviewsManager itemPreviewsManager, IPopupNotificationsQueue popupNotificationsQueue,
			AddPreviewsSettingManager settings, IEnumerable<RemovePreviewsFromItemParams> prms, DirectoryPath tempDirectorytoStoreDeletedPreviewFiles ) :
			base( fileSystem, itemsManager, itemPreviewsManager, settings, tempDirectorytoStoreDeletedPreviewFiles )
		{
			mUndoManager = undoManager;
			mParams = prms;
			mPopupNotificationsQueue = popupNotificationsQueue;
		}

		public async Task ExecuteAsync()
		{
			mPopupNotificationsQueue.PushNotification( "PREVIEWS ARE BEING REMOVED NOW" );
			IEnumerable<RemoveImagePreviewsFromItemResult> results =
				await RemoveImagePreviewsFromItemsAsync().ConfigureAwait( false );
			// The undo data must be set before registering, so the action is already undoable once
			// the manager holds it.
			mUndoParams = UndoRemoveImagePreviewsActionItem.FromResults( results );

			await mUndoManager.RegisterActionAsync( this ).ConfigureAwait( false );
			// This notification is shown only after registration, so its undo button can only fire
			// for an action the manager already holds.
			mPopupNotificationsQueue.PushNotification(
				PopupNotification.WithButton( "PREVIEWS REMOVED", "UNDO", UndoAction, false ) );
		}

		protected override Task RedoAsync()
		{
			// Redo enumerates mParams again, repeating the same removals from the stored
			// parameters.
			return RemoveImagePreviewsFromItemsAsync();
		}

		private async Task<IEnumerable<RemoveImagePreviewsFromItemResult>> RemoveImagePreviewsFromItemsAsync()
		{
			var tasks = new List<Task<RemoveImagePreviewsFromItemResult>>();

			foreach ( RemovePreviewsFromItemParams prm in mParams )
			{
				IBaseItem item = prm.Item;
				// Previews are passed in ascending Index order; for example, indices 3, 1 and 2
				// become 1, 2 and 3.
				IImagePreview[] previews = prm.Previews.OrderBy( p => p.Index ).ToArray();
				RemovePreviewsFromItemOptions options = prm.Options;
				tasks.Add( RemovePreviewsFromItemAsync_NoThrow( item, previews, options ) );
			}

			await Task.WhenAll( tasks ).ConfigureAwait( false );

			// Every task has completed at this point, so reading Result does not block, and the
			// array keeps the order of mParams.
			return tasks.Select( t => t.Result ).ToArray();
		}

		private void UndoAction()
		{
			mUndoManager.UndoIfActionMatchesAsync( ActionInfo );
		}
	}
}
