/*
 * Stores, fetches, sizes, shares, copies and deletes item content on OneDrive on behalf of the
 * version control system. Each file-level operation first turns an item GUID, content hash and
 * storage location into a path through the injected storage path provider, then hands that path to
 * a single OneDriveApi instance. Upload and download also pick a compression service from the
 * item's content mode. Deletion works on folders, using the path provider's overload that takes no
 * hash.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    /// <summary>
    /// Has no mutable state of its own, so all calls share only the path provider and the OneDrive
    /// API client built in the constructor.
    /// </summary>
    internal class OneDriveStorageProvider : IStorageProvider
    {
        /// <summary>
        /// Fixed to true, so callers may always use ShareContentAsync with this provider.
        /// </summary>
        public bool SupportsSharingContent
        {
            get
            {
                return true;
            }
        }

        private readonly OneDriveApi mOneDriveApi;
        private readonly IStoragePathProvider mStoragePathProvider;

        public OneDriveStorageProvider(IConnecterAppApi connecterAppApi, IStoragePathProvider storagePathProvider, IHostedTeamworkWorkspace hostedTeamworkWorkspace, string accessToken)
        {
            this.mStoragePathProvider = storagePathProvider;
            // The refresh method of the app API is passed as a method group, so the client gets a
            // callback along with the initial token.
            this.mOneDriveApi = new OneDriveApi(hostedTeamworkWorkspace, new Authentication.AccessTokenData(accessToken, null), connecterAppApi.RefreshVersionControlAccessTokenAsync);
        }

        public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
        {
            var filePath = this.GetStoragePath(itemGuid, hash, storageLocation);
            return await this.mOneDriveApi.FileExistsAsync(filePath)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
        {
            var storagePath = this.GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
            // The compression service comes from the same ContentMode as in StoreContentAsync; if
            // only one side changed how it derives it, stored bytes would no longer be read back
            // the way they were written.
            var compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();
            return await this.mOneDriveApi.DownloadFileAsync(storagePath, compressionService)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
        {
            var filePath = this.GetStoragePath(itemGuid, hash, storageLocation);
            var itemInfo = await this.mOneDriveApi.GetItemInfoAsync(filePath)
                .ConfigureAwait(continueOnCapturedContext: false);
            // A null info result is reported as FileNotFound rather than thrown as an error.
            if (itemInfo != null)
            {
                return GetContentSizeResult.Successful(itemInfo.Size);
            }
            else
            {
                return GetContentSizeResult.FileNotFound;
            }
        }

        public async Task StoreContentAsync(ItemContentData contentData, System.IO.Stream contentStream, IProgress<StoreFileContentProgressData> progress)
        {
            var storagePath = this.GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);
            // Must match the derivation in GetContentAsync so uploaded content can be downloaded
            // again.
            var compressionService = contentData.StorageOptions.ContentMode.GetCompressionService();
            await this.mOneDriveApi.UploadFileAsync(contentStream, storagePath, compressionService)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
        {
            var storagePath = this.GetStoragePath(itemGuid, hash, storageLocation);
            return await this.mOneDriveApi.ShareFileAsync(storagePath)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, Connecter.Model.Items.StorageLocation destinationLocation)
        {
            var sourceStoragePath = this.GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
            // Source and destination use the same GUID and hash and differ only in location, so
            // the copy keeps the same content identity under a new folder.
            var destinationStoragePath = this.GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);
            await this.mOneDriveApi.CopyFilesAsync(sourceStoragePath, destinationStoragePath)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
        {
            // Removes everything for the item by deleting its root-folder location in one call.
            await this.DeleteFolderAsync(itemGuid, Connecter.Model.Items.StorageLocation.RootFolder)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task DeleteFolderAsync(Guid itemGuid, Connecter.Model.Items.StorageLocation storageLocation)
        {
            // Uses the path provider overload without a hash, which yields a location path rather
            // than a single content file's path.
            var storagePath = WebResourcePath.Create(this.mStoragePathProvider.GetStoragePath(itemGuid, storageLocation));
            await this.mOneDriveApi.DeleteItemAsync(storagePath)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Shared by every hash-based operation, so all of them resolve paths the same way.
        /// </summary>
        private WebResourcePath GetStoragePath(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation)
        {
            return WebResourcePath.Create(this.mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
        }
    }
}
