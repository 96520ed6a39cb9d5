/*
 * Exposes Dropbox file operations such as listing, existence checks, uploads, downloads, copying,
 * sharing and deletion. Every method hands a lambda calling the matching DropboxFileService method
 * to the one shared RequestService and returns that call's task. The RequestService is built once
 * from the workspace, the access token and an optional credential refresh callback. Each lambda
 * reads the token from the request service when it runs, not when the API method is called.
 */
using System;
using System.Threading.Tasks;
using Connecter.Authentication;
using sybelio.api.Rest.Web;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    class DropboxApi
    {
        private readonly RequestService mRequestService;

        /// <summary>
        /// The refresh callback defaults to null and is passed on to the request service unchanged.
        /// </summary>
        public DropboxApi(IHostedTeamworkWorkspace hostedTeamworkWorkspace, string accessToken, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction = null)
        {
            mRequestService = new RequestService(hostedTeamworkWorkspace, new AccessTokenData(accessToken), refreshCredentialsAction);
        }

        public Task<System.Collections.Generic.IEnumerable<Connecter.IO.StorageItem>> GetStorageItemsInFolderAsync(Connecter.WebDirectoryPath directoryPath, ListDropboxItemOptions options)
        {
            // Calling mRequestService.AccessToken() inside the lambda, rather than capturing a
            // value beforehand, lets each run use whatever token the request service holds at that
            // point.
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.GetStorageItemsInFolderAsync(mRequestService.AccessToken(), directoryPath, options)
            );
        }

        public Task<bool> FileExistsAsync(string filePath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.FileExistsAsync(mRequestService.AccessToken(), filePath)
            );
        }

        public Task<global::Dropbox.Api.Files.FileMetadata> TryGetFileMetaAsync(string filePath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.TryGetFileMetaAsync(mRequestService.AccessToken(), filePath)
            );
        }

        /// <summary>
        /// Uploads an in-memory byte array; the overload below takes a stream instead, and both
        /// pass the cancellation token through.
        /// </summary>
        public Task UploadFileAsync(string filePath, byte[] data, System.Threading.CancellationToken cancellation)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.UploadFileAsync(mRequestService.AccessToken(), filePath, data, cancellation)
            );
        }

        public Task UploadFileAsync(string filePath, System.IO.Stream stream, System.Threading.CancellationToken cancellation)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.UploadFileAsync(mRequestService.AccessToken(), filePath, stream, cancellation)
            );
        }

        /// <summary>
        /// The returned result comes directly from DropboxFileService.DownloadFileAsync, wrapped
        /// only by the request service.
        /// </summary>
        public Task<DownloadFileContentResult> DownloadFileAsync(string filePath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.DownloadFileAsync(mRequestService.AccessToken(), filePath)
            );
        }

        /// <summary>
        /// This overload also takes a compression service and a progress reporter, and returns the
        /// uploaded file's metadata.
        /// </summary>
        public Task<global::Dropbox.Api.Files.FileMetadata> UploadFileAsync(string filePath, System.IO.Stream contentStream, Connecter.Compression.ICompressionService compressionService, IProgress<StoreFileContentProgressData> progress, System.Threading.CancellationToken cancellation)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.UploadFileAsync(mRequestService.AccessToken(), filePath, contentStream, compressionService, progress, cancellation)
            );
        }


        public Task CopyFileAsync(string srcFilePath, string destFilePath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.CopyFileAsync(mRequestService.AccessToken(), srcFilePath, destFilePath)
            );
        }

        /// <summary>
        /// Returns the string result of sharing the file, as produced by
        /// DropboxFileService.ShareFileAsync.
        /// </summary>
        public Task<string> ShareFileAsync(string filePath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.ShareFileAsync(mRequestService.AccessToken(), filePath)
            );
        }

        public Task DeleteFolderAsync(string folderPath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.DeleteFolderAsync(mRequestService.AccessToken(), folderPath)
            );
        }

        public Task DeleteFileAsync(string folderPath)
        {
            return mRequestService.MakeRequestAsync(
                () => DropboxFileService.DeleteFolderAsync(mRequestService.AccessToken(), folderPath)
            );
        }
    }
}
