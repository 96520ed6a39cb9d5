using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio;
using sybelio.IO;

namespace Connecter.Components.StorageProviderViewer
{
	[Export(typeof(IStorageProviderFoldersService))]
	internal class StorageProviderFoldersService : IStorageProviderFoldersService
	{
		readonly IFileSystem mFileSystem;
		readonly Teamwork.IConnecterAppApi mConnecterAppApi;
		readonly Teamwork.ITeamworkModuleState mTeamworkModuleState;

        IStorage mStorageApi;
        bool mIsInitialized;

		public string StorageName
		{
			get
			{
                // Before mStorageApi is set, the name is empty rather than null.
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

        /// <summary>
        /// MEF builds the service through this constructor, supplying the three imports.
        /// </summary>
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
            // Listing always runs InitializeAsync first, which queries version control only while
            // mIsInitialized is false.
            await InitializeAsync().ConfigureAwait(false);

            return await mStorageApi.GetStorageItemsInFolderAsync(directoryPath, options).ConfigureAwait(false);
		}

        public async Task UploadFileAsync(WebFilePath filePath, Stream stream)
        {
            // Unlike listing, this does not call InitializeAsync; mStorageApi is used as it
            // stands.
            await mStorageApi.UploadFileAsync(filePath, stream).ConfigureAwait(false);

            // Listeners are notified only after the upload task completes; if the upload throws,
            // no event is raised.
            RaiseFileUploaded(filePath);
        }

		public async Task DeleteItemAsync(StorageItem storageItem)
		{
			await mStorageApi.DeleteItemAsync(storageItem).ConfigureAwait(false);

            // Raised only after the delete succeeds, so listeners never see an item that failed to
            // delete.
            RaiseStorageItemDeleted(storageItem);
		}

        public async Task<string> ShareFileAsync(StorageFile storageFile)
        {
            return await mStorageApi.ShareFileAsync(storageFile).ConfigureAwait(false);
        }

		public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile)
		{
            // The task is returned without awaiting, so no extra state machine is built and
            // exceptions surface at the caller's await.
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
				var result = await mConnecterAppApi.GetVersionControlAsync((Teamwork.IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace).ConfigureAwait(false);
			}
		}
		#region Raise Events
		void RaiseFileUploaded(WebFilePath webFilePath)
		{
			// Copying the delegate to a local before the null check means a handler removed on
			// another thread between the check and the call cannot cause a NullReferenceException.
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
