/*
 * Handles messages of type "ReceiveExportedPackages". The body's two path strings are converted to
 * directory paths and passed, with the exported asset list, to a new PckageAssetAction built from
 * every injected service. The handler itself does no file work and never replies; the action
 * carries out the processing.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using sybelio.IO;

using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Integration;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export( typeof( IMessageHandler ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class ReceiveExportedPackagesMessageHandler : IMessageHandler
	{
		/// <summary>
		/// These services are only stored here and passed on to each PckageAssetAction.
		/// </summary>
		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mItemsManager;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly IMessageDialog mMessageDialog;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly IRepositoriesManager mRepositoriesManager;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

		[ImportingConstructor]
		public ReceiveExportedPackagesMessageHandler( IFileSystem fileSystem, IItemsManager itemsManager, IItemPreviewsManager itemPreviewsManager, IMessageDialog messageDialog,
		                                              ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager, IPopupNotificationsQueue popupNotificationsQueue )
		{
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mMessageDialog = messageDialog;
			mItemPreviewsManager = itemPreviewsManager;
			mCurrentStateService = currentStateService;
			mRepositoriesManager = repositoriesManager;
			mPopupNotificationsQueue = popupNotificationsQueue;
		}

		public bool CanHandle( MessageMetadata messageMetadata )
		{
			return ( messageMetadata.Type == "ReceiveExportedPackages" );
		}

		public Type ExpectedContentBodyType( MessageMetadata messageMetadata )
		{
			return ( typeof( ReceiveExportedPackages ) );
		}

		public async Task<HandleMessageResult> HandleAsync( Message message )
		{
			// The content is cast to ReceiveExportedPackages, the type that
			// ExpectedContentBodyType declares for this handler.
			var receiveExportedPackages = message.Content as ReceiveExportedPackages;
			// Processing starts and the handler returns right away without a response.
			ProcessPackages( receiveExportedPackages );
			return ( HandleMessageResult.WithoutResponse );
		}

		private void ProcessPackages( ReceiveExportedPackages message )
		{
			// Both strings become DirectoryPath values before they reach the action.
			var packageDirectoryFullPath = message.PackageDirectoryFullPath.ToDirectoryPath();
			var packageDestinationFolder = message.PackageDestinationFolder.ToDirectoryPath();


			// A fresh action is created for each message, so separate messages share no action
			// state.
			var pckageAssetAction = new PckageAssetAction( mFileSystem, mItemsManager, mItemPreviewsManager, mMessageDialog, mCurrentStateService, mRepositoriesManager, mPopupNotificationsQueue,
			                                               new PckageAssetActionParams( packageDirectoryFullPath, packageDestinationFolder, message.ExportedAssets ) );
			// ExecuteAsync is started but not awaited, so ProcessPackages returns before the
			// packages have been handled.
			pckageAssetAction.ExecuteAsync();
		}
	}
}
