/*
 * Stores, reads, copies, shares and deletes item content as blobs in Azure blob storage. Every
 * per-content call builds a WebFilePath from the item guid, content hash and storage location
 * through the path provider, then hands it to the blob API. Uploads and downloads also pick a
 * compression service from the content's ContentMode, so both directions use the same one.
 * Deletion works on folders instead, and whole-item deletion targets the RootFolder location. Blob
 * and BlobProperties carry listing results, and the size lookup reads ContentLength from them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Cryptography;
using Connecter.Model.Items;
using Connecter.Teamwork.Components.VersionControlSystem;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
	internal class AzureBlobStoreStorageProvider : IStorageProvider
	{
		private readonly AzureBlobStoreApi mObjectStorageApi;
		private readonly IStoragePathProvider mStoragePathProvider;

		public bool SupportsSharingContent => true;

		public AzureBlobStoreStorageProvider(IConnecterAppApi connecterAppApi,
			IStoragePathProvider storagePathProvider,
			IHostedTeamworkWorkspace hostedTeamworkWorkspace,
			AzureBlobStorageData azureBlobStorageData)
		{
			mStoragePathProvider = storagePathProvider;
			// The blob API is given the app's access-token refresh method as a delegate rather
			// than a token value.
			mObjectStorageApi = new AzureBlobStoreApi(hostedTeamworkWorkspace, azureBlobStorageData, connecterAppApi.RefreshVersionControlAccessTokenAsync);
		}

		public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			return await mObjectStorageApi.FileExistsAsync(GetStoragePath(itemGuid, hash, storageLocation)).ConfigureAwait(false);
		}

		public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
		{
			var filePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

			// Decompression is chosen the same way StoreContentAsync chooses compression, so
			// content stored as Compressed is read back through GZip. A ContentMode with no
			// mapping throws NotSupportedException before any download starts.
			return await mObjectStorageApi.DownloadFileAsync(filePath, contentData.StorageOptions.ContentMode.GetCompressionService()).ConfigureAwait(false);
		}

		public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			var filePath = GetStoragePath(itemGuid, hash, storageLocation);
			// Size comes from listing the full file path rather than from downloading the content.
			var files = await mObjectStorageApi.ListBlobsAsync(filePath.FullPath).ConfigureAwait(false);

			// Only the first listed blob is used. An empty listing yields FileNotFound rather than
			// an exception.
			var existingFile = files.Blobs.FirstOrDefault();
			return existingFile == null
				? GetContentSizeResult.FileNotFound
				: GetContentSizeResult.Successful(existingFile.Properties.ContentLength);
		}

		public async Task StoreContentAsync(ItemContentData contentData, Stream contentStream, IProgress<StoreFileContentProgressData> progress)
		{
			var filePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
			var compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();

			try
			{
				await mObjectStorageApi.UploadFileAsync(filePath, contentStream, compressionService).ConfigureAwait(false);
			}
			catch (Exception)
			{
				throw;
			}
		}


		public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation)
		{
			var existingFilePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
			// Source and destination use the same item guid and hash, so the two paths differ only
			// in storage location.
			var newFilePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);

			await mObjectStorageApi.CopyFileAsync(existingFilePath, newFilePath).ConfigureAwait(false);
		}

		public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			var filePath = GetStoragePath(itemGuid, hash, storageLocation);

			return await mObjectStorageApi.ShareFileAsync(filePath).ConfigureAwait(false);
		}

		public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
		{
			await DeleteFolderAsync(itemGuid, StorageLocation.RootFolder).ConfigureAwait(false);
		}

		public async Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation)
		{
			// This uses the path provider's overload without a hash, which gives a folder path for
			// WebDirectoryPath rather than a file path.
			var folderPath = mStoragePathProvider.GetStoragePath(itemGuid, storageLocation);

			await mObjectStorageApi.DeleteFolderAsync(new WebDirectoryPath(folderPath)).ConfigureAwait(false);
		}

		/// <summary>
		/// Every single-file operation in this class gets its path here, so all of them resolve the
		/// same key for the same guid, hash and location.
		/// </summary>
		private WebFilePath GetStoragePath(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
		{
			return new WebFilePath(mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
		}
	}


	/// <summary>
	/// The enumeration results returned by the azure blob store.
	/// </summary>
	public class EnumerationResults
	{
		/// <summary>
		/// The blobs in the folder.
		/// </summary>
		public Blob[] Blobs
		{
			get; set;
		}
	}

	/// <summary>
	/// An azure blob store blob.
	/// </summary>
	public class Blob
	{
		/// <summary>
		/// The blob name.
		/// </summary>
		public string Name
		{
			get; set;
		}

		/// <summary>
		/// Indicates whether the blob has been deleted.
		/// </summary>
		public bool Deleted
		{
			get; set;
		}

		/// <summary>
		/// The blob properties.
		/// </summary>
		public BlobProperties Properties
		{
			get; set;
		}

		/// <summary>
		/// The path to the file.
		/// </summary>
		public WebFilePath FilePath
		{
			get
			{
				// Built from Name on each read, so it follows any later change to Name.
				return new WebFilePath(Name);
			}
		}
	}

	/// <summary>
	/// The Azure blob store blob properties.
	/// </summary>
	public class BlobProperties
	{
		/// <summary>
		/// The blob content length.
		/// </summary>
		public long ContentLength
		{
			get; set;
		}

		/// <summary>
		/// The last modified date.
		/// </summary>
		public DateTime LastModified
		{
			get; set;
		}
	}
}
