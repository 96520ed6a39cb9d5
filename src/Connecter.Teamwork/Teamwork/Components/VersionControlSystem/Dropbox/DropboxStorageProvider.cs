/*
 * Stores, reads, measures, copies, shares and deletes item content in Dropbox. Each item Guid,
 * content hash and storage location is turned into a path by the path provider, and the DropboxApi
 * wrapper does the remote work. Every operation except the folder deletions turns the SDK's
 * AuthException into InvalidTokenException, so callers deal with a single token failure type.
 * Uploads are given the compression service chosen by the item's content mode, and downloads
 * decompress with the same service. Folder deletions run one at a time through a shared async
 * lock.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.Model.Items;
using Connecter.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    internal class DropboxStorageProvider : IStorageProvider
    {
        private readonly DropboxApi mDropboxApi;
        private readonly DropboxStoragePathProvider mPathProvider;

        public bool SupportsSharingContent => true;

        /// <summary>
        /// This lock is held only around folder deletes, so at most one folder delete per provider
        /// instance runs at once. Reads, uploads and copies do not wait on it.
        /// </summary>
        private readonly AsyncLock mDeleteLock;

        public DropboxStorageProvider(IConnecterAppApi connecterAppApi, IStoragePathProvider storagePathProvider, ITeamworkModuleState teamworkModuleState, string accessToken)
        {
            mDeleteLock = new AsyncLock();

            var activeWorkspaceGuid = Guid.Empty;
            IHostedTeamworkWorkspace hostedWorkspace = null;
            // Only a hosted teamwork workspace is passed to the API wrapper. For any other
            // workspace type, hostedWorkspace stays null and the wrapper receives null.
            if (teamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                hostedWorkspace = (IHostedTeamworkWorkspace) teamworkModuleState.ActiveWorkspace;
                activeWorkspaceGuid = hostedWorkspace.Guid;
            }

            mPathProvider = new DropboxStoragePathProvider(storagePathProvider);

            // The app's refresh method for the version control access token is passed as a
            // callback together with the initial token.
            mDropboxApi = new DropboxApi(hostedWorkspace, accessToken, connecterAppApi.RefreshVersionControlAccessTokenAsync);
        }

        public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(itemGuid, hash, storageLocation);

                return await mDropboxApi.FileExistsAsync(filePath).ConfigureAwait(false);
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
        }

        public async Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

                var downloadResult = await mDropboxApi.DownloadFileAsync(filePath).ConfigureAwait(false);
                // A failed download is returned as it is, without any attempt to decompress it.
                if (!downloadResult.IsSuccessful)
                {
                    return downloadResult;
                }

                // Decompression uses the content mode of the requested item. Content stored under
                // a different mode would not decode correctly.
                var unCompressedData = await contentData.StorageOptions.ContentMode.GetCompressionService().DecompressAsync(downloadResult.FileContent).ConfigureAwait(false);

                return DownloadFileContentResult.Successful(unCompressedData);
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
        }

        public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(itemGuid, hash, storageLocation);

                var fileMeta = await mDropboxApi.TryGetFileMetaAsync(filePath).ConfigureAwait(false);

                // A missing file is reported as FileNotFound rather than thrown, so callers can
                // tell absence apart from failure.
                if (fileMeta == null)
                {
                    return GetContentSizeResult.FileNotFound;
                }

                return GetContentSizeResult.Successful((long) fileMeta.Size);
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
        }

        public async Task StoreContentAsync(ItemContentData contentData, Stream contentStream, IProgress<StoreFileContentProgressData> progress)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

                // If a file already exists at the computed path, it is kept and the upload is
                // skipped. Storing the same item, hash and location twice therefore uploads only
                // once.
                var existingFileData = await mDropboxApi.TryGetFileMetaAsync(filePath).ConfigureAwait(false);
                if (existingFileData == null)
                {
                    var contentCompressionService = contentData.StorageOptions.ContentMode.GetCompressionService();

                    existingFileData = await mDropboxApi.UploadFileAsync(filePath, contentStream, contentCompressionService, progress, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
            catch (global::Dropbox.Api.ApiException<global::Dropbox.Api.Files.UploadError>)
            {
                // Upload errors from the API propagate unchanged, while auth errors are wrapped
                // above.
                throw;
            }
        }

        public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
        {
            // Removes all of an item's content by deleting its folder at the root storage
            // location.
            await DeleteFolderAsync(itemGuid, StorageLocation.RootFolder).ConfigureAwait(false);
        }

        public async Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation)
        {
            // The using block releases the lock when the delete finishes, even if the delete
            // throws. Unlike the other operations, deletion does not translate AuthException.
            using (await mDeleteLock.AcquireLockAsync().ConfigureAwait(false))
            {
                await DeleteContentForItemAsync(itemGuid, storageLocation).ConfigureAwait(false);
            }
        }

        public async Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);
                // Source and destination share the item Guid and content hash, so only the storage
                // location differs between the two paths.
                var destinationFilePath = mPathProvider.GetFilePathFor(itemGuid, sourceContentData.ContentHash, destinationLocation);

                await mDropboxApi.CopyFileAsync(filePath, destinationFilePath).ConfigureAwait(false);
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
        }

        public async Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            try
            {
                var filePath = mPathProvider.GetFilePathFor(itemGuid, hash, storageLocation);

                return await mDropboxApi.ShareFileAsync(filePath).ConfigureAwait(false);
            }
            catch (global::Dropbox.Api.AuthException e)
            {
                throw new InvalidTokenException(e.Message);
            }
        }

        private async Task DeleteContentForItemAsync(Guid itemGuid, StorageLocation storageLocation)
        {
            // GetStoragePath returns the folder for the item and location, not a file path.
            // Everything under that folder is removed.
            var directoryPath = mPathProvider.GetStoragePath(itemGuid, storageLocation);
            await mDropboxApi.DeleteFolderAsync(directoryPath).ConfigureAwait(false);
        }
    }
}
