/*
 * Stores item content in Amazon S3 by turning each request into an S3 path and handing it to
 * AmazonS3Api. Per-content operations turn the item GUID, content hash and storage location into a
 * file path through the injected path provider. Folder deletion uses the provider's hash-less
 * overload to get a directory instead. Uploads and downloads pick their compression service from
 * the content's storage mode. Besides the path provider, the only state is the API wrapper built
 * once in the constructor.
 */
using System;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.AmazonS3
{
    internal class AmazonS3StorageProvider : IStorageProvider
    {
        public bool SupportsSharingContent { get { return true; } }

        private readonly AmazonS3Api mAmazonS3Api;
        private readonly IStoragePathProvider mStoragePathProvider;

        public AmazonS3StorageProvider(IConnecterAppApi connecterAppApi, IStoragePathProvider storagePathProvider, IHostedTeamworkWorkspace hostedTeamworkWorkspace, AWSStorageData storageData)
        {
            mStoragePathProvider = storagePathProvider;
            // The app's token refresh method is passed as a delegate rather than called here, so
            // AmazonS3Api decides when access tokens are renewed.
            mAmazonS3Api = new AmazonS3Api(hostedTeamworkWorkspace, storageData, connecterAppApi.RefreshVersionControlAccessTokenAsync);
        }

        public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            return await mAmazonS3Api.FileExistsAsync(GetStoragePath(itemGuid, hash, storageLocation)).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
        {
            var filePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
            // The compression service comes from ContentMode, the same way as in
            // StoreContentAsync, so content is read back with the service it was written with.
            return await mAmazonS3Api.DownloadFileAsync(filePath, contentData.StorageOptions.ContentMode.GetCompressionService()).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            WebFilePath filePath = GetStoragePath(itemGuid, hash, storageLocation);
            long fileSize = await mAmazonS3Api.GetFileSizeAsync(filePath).ConfigureAwait(continueOnCapturedContext: false);
            // The API reports a missing file as -1, so a zero-byte file still counts as found:
            // size 0 gives Successful(0), while -1 gives FileNotFound.
            return fileSize > -1 ? GetContentSizeResult.Successful(fileSize) : GetContentSizeResult.FileNotFound;
        }

        public async Task StoreContentAsync(ItemContentData contentData, System.IO.Stream contentStream, IProgress<StoreFileContentProgressData> progress)
        {
            WebFilePath storagePath = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
            ICompressionService compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();
            await mAmazonS3Api.UploadFileAsync(storagePath, contentStream, compressionService).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            WebFilePath filePath = GetStoragePath(itemGuid, hash, storageLocation);
            return await mAmazonS3Api.ShareFileAsync(filePath).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation)
        {
            WebFilePath sourceFilePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
            // Source and destination share the item GUID and hash; only the location differs, so
            // the same content is copied between locations of one item.
            WebFilePath destinationFilePath = GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);
            await mAmazonS3Api.CopyFileAsync(sourceFilePath, destinationFilePath).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
        {
            // Deleting the RootFolder location removes everything stored for the item, not just
            // one content version.
            await DeleteFolderAsync(itemGuid, StorageLocation.RootFolder).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation)
        {
            // This overload takes no hash and yields a folder path, which is wrapped as a
            // WebDirectoryPath instead of a WebFilePath.
            string path = mStoragePathProvider.GetStoragePath(itemGuid, storageLocation);
            await mAmazonS3Api.DeleteFolderAsync(new WebDirectoryPath(path)).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Every per-content operation builds its path here, so store, read, share and copy all
        /// resolve the same GUID, hash and location to the same S3 key.
        /// </summary>
        private WebFilePath GetStoragePath(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            return new WebFilePath(mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
        }
    }
}
