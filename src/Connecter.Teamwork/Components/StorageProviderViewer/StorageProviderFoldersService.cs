/*
 * Gives the storage provider viewer one storage backend, chosen by the type of data store that the
 * active workspace's version control uses. The first folder listing builds that backend: it asks
 * the app API for the workspace's version control and picks a storage class by data store type.
 * Every other call forwards to the cached backend. Uploads and deletes raise events once the
 * backend call completes, so viewers can react. Only the listing call initializes, so it must run
 * before uploading, deleting, sharing or downloading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Teamwork.Components.VersionControlSystem.AmazonS3;
using Connecter.Teamwork.Components.VersionControlSystem.Azure;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;
using Connecter.Teamwork.Components.VersionControlSystem.Google.Drive;
using Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;
using sybelio;
using sybelio.IO;

namespace Connecter.Components.StorageProviderViewer
{
	/// <summary>
	/// Exported to MEF as IStorageProviderFoldersService and built through the importing
	/// constructor below.
	/// </summary>
	[Export(typeof(IStorageProviderFoldersService))]
	internal class StorageProviderFoldersService : IStorageProviderFoldersService
	{
		readonly IFileSystem mFileSystem;
		readonly Teamwork.IConnecterAppApi mConnecterAppApi;
		readonly Teamwork.ITeamworkModuleState mTeamworkModuleState;

        /// <summary>
        /// Null until InitializeAsync runs; the forwarding methods read it without a check.
        /// </summary>
        IStorage mStorageApi;
        /// <summary>
        /// Set once and never reset, so a later change of active workspace does not rebuild
        /// mStorageApi.
        /// </summary>
        bool mIsInitialized;

		public string StorageName
		{
			get
			{
                // Before the first listing call no backend exists, so the name is empty instead of
                // a null dereference.
                if (mStorageApi != null)
                {
                    return mStorageApi.Name;
                }
                else
                {
                    return string.Empty;
                }
			}
		}

		public event SingleValueArgsEventHandler<WebFilePath> FileUploaded;
		public event SingleValueArgsEventHandler<StorageItem> StorageItemDeleted;

        [ImportingConstructor]
		public StorageProviderFoldersService(
			IFileSystem fileSystem,
			Teamwork.IConnecterAppApi connecterAppApi,
			Teamwork.ITeamworkModuleState teamworkModuleState)
		{
			mFileSystem = fileSystem;
			mConnecterAppApi = connecterAppApi;
			mTeamworkModuleState = teamworkModuleState;
		}

		public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options = GetStorageItemsOptions.None)
		{
            // The only caller of InitializeAsync: the first call creates the backend, and later
            // calls pass straight through.
            await InitializeAsync().ConfigureAwait(false);

            return await mStorageApi.GetStorageItemsInFolderAsync(directoryPath, options).ConfigureAwait(false);
		}

        public async Task UploadFileAsync(WebFilePath filePath, Stream stream)
        {
            // The event follows only a completed upload, and an exception from the backend skips
            // it. Because of ConfigureAwait(false), handlers may run on a thread-pool thread.
            await mStorageApi.UploadFileAsync(filePath, stream).ConfigureAwait(false);

            RaiseFileUploaded(filePath);
        }

		public async Task DeleteItemAsync(StorageItem storageItem)
		{
			await mStorageApi.DeleteItemAsync(storageItem).ConfigureAwait(false);

            // As with uploads, subscribers hear of a deletion only after the backend call returns
            // without throwing.
            RaiseStorageItemDeleted(storageItem);
		}

        public async Task<string> ShareFileAsync(StorageFile storageFile)
        {
            return await mStorageApi.ShareFileAsync(storageFile).ConfigureAwait(false);
        }

		public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile)
		{
            return mStorageApi.DownloadFileContentAsync(storageFile);
		}

        public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile, Connecter.Compression.ICompressionService compressionService)
		{
			return mStorageApi.DownloadFileContentAsync(storageFile, compressionService);
		}

		async Task InitializeAsync()
		{
            if (!mIsInitialized)
			{
				// The direct cast throws InvalidCastException if the active workspace is not a
				// hosted one.
				var workspace = (Teamwork.IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace;
				var result = await mConnecterAppApi.GetVersionControlAsync(workspace).ConfigureAwait(false);
				var dataStoreInfo = result.DataStoreInfo;

				// The storage API follows the version control's data store, with its access refreshed
				// as version control's is.
				switch (dataStoreInfo.Type)
				{
					case Teamwork.WorkspaceDataStoreType.Dropbox:
						mStorageApi = new DropboxStorage(new DropboxApi(workspace, dataStoreInfo.AccessToken, mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
					case Teamwork.WorkspaceDataStoreType.OneDrive:
						// OneDrive alone takes the token wrapped in AccessTokenData, with null as
						// its second value.
						mStorageApi = new OneDriveStorage(new OneDriveApi(workspace, new Authentication.AccessTokenData(dataStoreInfo.AccessToken, null), mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
					case Teamwork.WorkspaceDataStoreType.GoogleDrive:
						mStorageApi = new GoogleDriveStorage(new GoogleDriveApi(workspace, dataStoreInfo.GoogleDriveStorgeData, mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
					case Teamwork.WorkspaceDataStoreType.Local:
						// The local case needs no token or refresh callback, only the file system
						// and the directory path.
						mStorageApi = new LocalStorage(mFileSystem, dataStoreInfo.LocalDirectoryPath);
						break;
					case Teamwork.WorkspaceDataStoreType.GoogleObjectStore:
						mStorageApi = new GoogleObjectStore(new GoogleObjectStorageApi(workspace, dataStoreInfo.GoogleObjectStorageData, mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
					case Teamwork.WorkspaceDataStoreType.AzureBlobStore:
						mStorageApi = new AzureBloblStorage(new AzureBlobStoreApi(workspace, dataStoreInfo.AzureBlobStorageData, mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
					case Teamwork.WorkspaceDataStoreType.AmazonS3:
						mStorageApi = new AmazonS3Storage(new AmazonS3Api(workspace, dataStoreInfo.AWSStorageData, mConnecterAppApi.RefreshVersionControlAccessTokenAsync));
						break;
				}
				// Set only after the awaited call succeeds, so a failed GetVersionControlAsync
				// leaves the flag false and the next listing call tries again.
				mIsInitialized = true;
			}
		}
		#region Raise Events
		void RaiseFileUploaded(WebFilePath webFilePath)
		{
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot cause a null invocation.
			var fileUploaded = FileUploaded;
			if (fileUploaded != null)
			{
				fileUploaded(this, new SingleValueEventArgs<WebFilePath>(webFilePath));
			}
		}

		void RaiseStorageItemDeleted(StorageItem storageItem)
		{
			var itemDeleted = StorageItemDeleted;
			if (itemDeleted != null)
			{
				itemDeleted(this, new SingleValueEventArgs<StorageItem>(storageItem));
			}
		}
		#endregion
	}
}
