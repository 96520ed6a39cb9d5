/*
 * Stores, fetches, sizes, shares, copies and deletes item content on Google Drive. Each call turns
 * an item GUID, content hash and storage location into a Drive path and passes it to one
 * GoogleDriveApi instance. Every per-file operation builds its path through the private
 * GetStoragePath helper, so the path layout comes entirely from the injected path provider. Upload
 * and download pick their compression service the same way, from the content's storage mode, so
 * stored bytes are read back with the matching codec.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
	internal class GoogleDriveStorageProvider : IStorageProvider
	{
		private readonly GoogleDriveApi mApi;
		private readonly IStoragePathProvider mStoragePathProvider;

		public bool SupportsSharingContent => true;

		public GoogleDriveStorageProvider(IConnecterAppApi connecterAppApi, IStoragePathProvider storagePathProvider, IHostedTeamworkWorkspace hostedTeamworkWorkspace, GoogleDriveStorgeData googleDriveStorgeData)
		{
			mStoragePathProvider = storagePathProvider;
			// The API is handed the app's access-token refresh method as a delegate rather than a
			// token, letting it request a fresh token itself.
			mApi        = new GoogleDriveApi(hostedTeamworkWorkspace, googleDriveStorgeData, connecterAppApi.RefreshVersionControlAccessTokenAsync);
		}

		public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			var storagePath = GetStoragePath(itemGuid, hash, storageLocation);

			return await mApi.FileExistsAsync(storagePath).ConfigureAwait(false);
		}

		public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
		{
			var storagePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
			return await mApi.DownloadFileAsync(storagePath, contentData.StorageOptions.ContentMode.GetCompressionService()).ConfigureAwait(false);
			
		}

		public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			var storagePath = GetStoragePath(itemGuid, hash, storageLocation);
			// Any status other than Successful maps to FileNotFound, including NotFound, so
			// callers cannot tell a missing file from other lookup failures.
			switch (await mApi.GetItemByPathAsync(storagePath).ConfigureAwait(false))
			{
				case { Status: GetDriveItemStatus.Successful } result:
					return GetContentSizeResult.Successful(result.Item.Size);

				case { Status: GetDriveItemStatus.NotFound }:
					return GetContentSizeResult.FileNotFound;
				default:
					return GetContentSizeResult.FileNotFound;
			}
		}

		public async Task StoreContentAsync(ItemContentData contentData, Stream contentStream,IProgress<StoreFileContentProgressData> progress)
		{
			var storagePath    = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

			var compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();
			await mApi.UploadFileAsync(storagePath, contentStream, compressionService).ConfigureAwait(false);
		}

		public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			var storagePath    = GetStoragePath(itemGuid, hash, storageLocation);
			return await mApi.ShareFileAsync(storagePath).ConfigureAwait(false);
		}

		public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation)
		{
			var sourceStoragePath      = GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
			// The source hash is reused for the destination path, so only the location differs
			// between the two paths.
			var destinationStoragePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);

			await mApi.CopyFileAsync(sourceStoragePath, destinationStoragePath).ConfigureAwait(false);
		}

		public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
		{
			// Deleting the item's RootFolder location removes all of its stored content in a
			// single folder delete.
			await DeleteFolderAsync(itemGuid, StorageLocation.RootFolder).ConfigureAwait(false);
		}

		public async Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation)
		{
			// Uses the provider's overload without a hash, which addresses the location's folder
			// rather than one content file.
			var folderPath = new Connecter.WebResourcePath(mStoragePathProvider.GetStoragePath(itemGuid, storageLocation));
			await mApi.DeleteFolderAsync(folderPath).ConfigureAwait(false);
		}

		/// <summary>
		/// Wraps the provider's path in a WebResourcePath, the path type the Drive API calls take.
		/// </summary>
		private WebResourcePath GetStoragePath(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			return new WebResourcePath(mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
		}
	}
}
