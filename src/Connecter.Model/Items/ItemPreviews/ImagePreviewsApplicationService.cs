/*
 * Exposes image preview add and remove operations as one shared MEF part. Each call builds a new
 * action object from the injected services and the caller's parameters, then runs it. Adding
 * registers the finished action with the undo manager here. Both remove paths receive the same
 * deleted-preview temporary directory, which is computed once in the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Model.Items.ItemPreviews
{
	/// <summary>
	/// The Shared creation policy makes the container hand out a single instance, so every caller
	/// gets the same fields and the same temporary directory path.
	/// </summary>
	[ Export( typeof ( IImagePreviewsApplicationService ) ) ]
	[ PartCreationPolicy( CreationPolicy.Shared ) ]
	internal class ImagePreviewsApplicationService : IImagePreviewsApplicationService
	{
		private readonly IFileSystem mFileSystem;
		private readonly IUndoManager mUndoManager;
		private readonly IItemsManager mItemsManager;
		private readonly IItemTypeSystem mItemTypeSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly IItemPreviewsManager mPreviewsManager;
		private readonly IMultiButtonDialog mMultiButtonDialog;
		private readonly IPopupNotificationsQueue mPopupNotificationQueue;
		private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
		private readonly AddPreviewsSettingManager mSettings;
		private readonly DirectoryPath mTempDirectoryToStoreDeletedPreviewFiles;

		[ ImportingConstructor ]
		public ImagePreviewsApplicationService( IFileSystem fileSystem, IUndoManager undoManager, IItemsManager itemsManager,
			IItemTypeSystem itemTypeSystem, ISettingsManager settingsManager, IMessageDialog messageDialog,
			IItemPreviewsManager previewsManager, IMultiButtonDialog multiButtonDialog,
			IPopupNotificationsQueue popupNotificationQueue, IBackgroundProcessesManager backgroundProcessesManager,
			AddPreviewsSettingManager settings )
		{
			mSettings = settings;
			mFileSystem = fileSystem;
			mUndoManager = undoManager;
			mItemsManager = itemsManager;
			mItemTypeSystem = itemTypeSystem;
			mMessageDialog = messageDialog;
			mMultiButtonDialog = multiButtonDialog;
			mPreviewsManager = previewsManager;
			mPopupNotificationQueue = popupNotificationQueue;
			mBackgroundProcessesManager = backgroundProcessesManager;

			// The path is built from the temporary data directory, the runtime type's name and a
			// fixed folder name. For this class the type name is ImagePreviewsApplicationService.
			mTempDirectoryToStoreDeletedPreviewFiles =
				settingsManager.TemporaryDataDirectory.GetChildDirectoryPath( GetType().Name, "DeletedPreviewImages" );
		}

		public async Task<AddImagePreviewsToItemsAppServiceResult> AddImagePreviewsAsync( AddImagePreviewsToItemsParams prms )
		{
			var action = new AddImagePreviewsToItemsAction( mItemsManager, mMessageDialog, mItemTypeSystem,
				mMultiButtonDialog, mPreviewsManager, mSettings, prms );
			AddImagePreviewsToItemsAppServiceResult result = await action.ExecuteAsync().ConfigureAwait( false );
			// Registration happens only after ExecuteAsync finishes. If ExecuteAsync throws,
			// nothing reaches the undo manager, and the result is returned only once the action is
			// registered.
			await mUndoManager.RegisterActionAsync( action ).ConfigureAwait( false );
			return result;
		}

		public Task RemoveImagePreviewsFromItemAsync( RemovePreviewsFromItemParams prms )
		{
			// Wraps the single request in a one-element array so that single and batch removal
			// share one path, including its undo handling.
			return RemoveImagePreviewsFromItemsAsync( new[] { prms } );
		}

		public async Task RemoveImagePreviewsFromItemsAsync( IEnumerable<RemovePreviewsFromItemParams> prms )
		{
			var action = new RemoveImagePreviewsFromItemsAction( mFileSystem, mUndoManager, mItemsManager, mPreviewsManager,
				mPopupNotificationQueue, mSettings, prms, mTempDirectoryToStoreDeletedPreviewFiles );
			// There is no undo registration here because this action registers itself with the
			// undo manager inside ExecuteAsync.
			await action.ExecuteAsync().ConfigureAwait( false );
		}

		public async Task<RemovedItemPreviewsAppServiceResult> RemoveAllImagePreivewsFromItemsAsync( RemoveAllImagePreviewsFromItemsParams prms )
		{
			var action = new RemoveAllImagePreivewsFromItemsAction( mFileSystem, mUndoManager, mItemsManager, mMessageDialog,
				mPreviewsManager, mPopupNotificationQueue, mBackgroundProcessesManager, mSettings, prms,
				mTempDirectoryToStoreDeletedPreviewFiles );
			return await action.ExecuteAsync().ConfigureAwait( false );
		}
	}
}
