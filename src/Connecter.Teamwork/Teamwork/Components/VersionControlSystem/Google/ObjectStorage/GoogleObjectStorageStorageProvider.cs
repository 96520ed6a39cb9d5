/*
 * Stores, fetches, copies, shares and deletes item content in Google object storage by delegating
 * each call to a GoogleObjectStorageApi. Every per-content method first turns the item guid,
 * content hash and storage location into a file path through the private GetStoragePath. Because
 * of this, upload, download, existence checks, size lookups and copies all use one path scheme
 * from the shared path provider. Downloads and uploads choose a compression service from the
 * content's storage options. Folder deletes use the provider's hash-less overload instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
	internal class GoogleObjectStorageStorageProvider : IStorageProvider
	{
		private readonly GoogleObjectStorageApi mApi;
		private readonly IStoragePathProvider mStoragePathProvider;

		public bool SupportsSharingContent => true;

		public GoogleObjectStorageStorageProvider(IConnecterAppApi connecterAppApi, IStoragePathProvider storagePathProvider, IHostedTeamworkWorkspace hostedTeamworkWorkspace, GoogleObjectStorageData objectStorageData)
		{
			mStoragePathProvider = storagePathProvider;
			mApi = new GoogleObjectStorageApi(hostedTeamworkWorkspace, objectStorageData, connecterAppApi.RefreshVersionControlAccessTokenAsync);
		}

		public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
		{
			return await mApi.FileExistsAsync(GetStoragePath(itemGuid, hash, storageLocation)).ConfigureAwait(false);
		}

		public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
		{
			var storePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
			return await mApi.DownloadFileAsync(storePath, contentData.StorageOptions.ContentMode.GetCompressionService()).ConfigureAwait(false);
		}

		public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
		{
			var storePath = GetStoragePath(itemGuid, hash, storageLocation);
			// The size comes from listing objects with the full path, not from a separate metadata
			// call.
			var listResult = await mApi.ListObjectsAsync(storePath.FullPath).ConfigureAwait(false);
			
			// A null or empty listing counts as no items, so a missing object returns FileNotFound
			// rather than throwing here.
			if (listResult.HasItems)
			{
				// If the listing holds several objects, only the first one's size is reported.
				var storeObject = listResult.Items.First();
				return GetContentSizeResult.Successful(storeObject.Size);
			}
			
			return GetContentSizeResult.FileNotFound;
		}

		public async Task StoreContentAsync(ItemContentData contentData, Stream contentStream, IProgress<StoreFileContentProgressData> progress)
		{
			var storePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
			// The compression service is chosen the same way as in GetContentAsync, so stored
			// content can be read back with the matching mode.
			var compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();
			await mApi.UploadFileAsync(storePath, contentStream, compressionService).ConfigureAwait(false);
		}

		public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, Connecter.Model.Items.StorageLocation destinationLocation)
		{
			var sourceStorePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
			// Source and destination share the item guid and content hash. Their paths differ only
			// by storage location, so a copy never changes which content a hash refers to.
			var destinationStorePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);

			await mApi.CopyFileAsync(sourceStorePath, destinationStorePath).ConfigureAwait(false);
		}

		public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
		{
			var storePath = GetStoragePath(itemGuid, hash, storageLocation);
			return await mApi.ShareFileAsync(storePath).ConfigureAwait(false);
		}

		public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
		{
			// Removing everything for an item is a single folder delete at the RootFolder
			// location, not a loop over individual objects.
			await DeleteFolderAsync(itemGuid, Connecter.Model.Items.StorageLocation.RootFolder).ConfigureAwait(false);
		}

		public async Task DeleteFolderAsync(Guid itemGuid, Connecter.Model.Items.StorageLocation storageLocation)
		{
			// This uses the overload without a hash, so the result is a folder path for the
			// location. It is wrapped as a directory path, not a file path.
			var folderPath = mStoragePathProvider.GetStoragePath(itemGuid, storageLocation);
			await mApi.DeleteFolderAsync(WebDirectoryPath.Create(folderPath)).ConfigureAwait(false);
		}

		/// <summary>
		/// This is the single mapping from item, hash and location to an object path. Changing it
		/// moves where every content operation reads and writes.
		/// </summary>
		private WebFilePath GetStoragePath(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
		{
			var storagePath = mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation);
			return new WebFilePath(storagePath);
		}
	}
}
