/*
 * Stores item content as files under a repository directory on an IFileSystem. Each file's path
 * comes from the storage path provider, keyed by item GUID, content hash and storage location.
 * Content is compressed on store and decompressed on read, using the compression service of the
 * content mode. Store, copy and read run on the thread pool through Task.Run. Only folder
 * deletions are serialized, by a single async lock. Sharing is not supported: ShareContentAsync
 * returns an empty string.
 */
using sybelio.IO;
using Connecter;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Threading;
using Connecter.Compression;
using Connecter.Model.Items;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem.InFolder
{
    internal class InFolderStorageProvider : IStorageProvider
    {
        private readonly IFileSystem mFileSystem;
        private readonly IStoragePathProvider mStoragePathProvider;
        private readonly DirectoryPath mRepositoryPath;

        public bool SupportsSharingContent { get { return false; } }

        /// <summary>
        /// Held only by DeleteFolderAsync, so deletions run one at a time. Stores, copies and reads
        /// do not take this lock.
        /// </summary>
        private readonly AsyncLock mDeleteLock = new AsyncLock();

        public InFolderStorageProvider(IFileSystem fileSystem, IStoragePathProvider storagePathProvider, DirectoryPath repositoryPath)
        {
            mFileSystem = fileSystem;
            mRepositoryPath = repositoryPath;
            mStoragePathProvider = storagePathProvider;
            // This changes the path provider that was passed in, so any other user of the same
            // instance also gets the platform separator.
            mStoragePathProvider.PathSeparator = System.IO.Path.DirectorySeparatorChar;
        }

        public async Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            var storagePath = GetStoragePath(itemGuid, hash, storageLocation);
            return await mFileSystem.FileExistsAsync(storagePath).ConfigureAwait(false);
        }

        public Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            return Task.FromResult(string.Empty);
        }

        public async Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            var storagePath = GetStoragePath(itemGuid, hash, storageLocation);

            var fileExists = await mFileSystem.FileExistsAsync(storagePath).ConfigureAwait(false);

            if (fileExists)
            {
                // The length is that of the file on disk. StoreContentAsync writes compressed
                // data, so this can differ from the original content size.
                var fileInfo = mFileSystem.GetFileInfo(storagePath.FullPath);
                return GetContentSizeResult.Successful(fileInfo.Length);
            }
            else
            {
                return GetContentSizeResult.FileNotFound;
            }
        }

        public Task StoreContentAsync(ItemContentData contentData, Stream contentStream, IProgress<StoreFileContentProgressData> progress)
        {
            return Task.Run(async () =>
            {
                var path = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

                // If a file already exists at this path, it is left as is and the stream is not
                // read. Progress is still reported below.
                if (!mFileSystem.FileExists(path))
                {
                    mFileSystem.CreateDirectoryIfNotExists(path.DirectoryPath);

                    await contentData.StorageOptions.ContentMode.GetCompressionService().CompressToFileAsync(mFileSystem, contentStream, path).ConfigureAwait(false);
                }

                // Notify the caller that the complete file has now been uploaded
                progress.Report(new StoreFileContentProgressData(contentStream.Length, contentStream.Length));
            });
        }

        public Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation)
        {
            return Task.Run(() =>
            {
                var sourceFilename = GetStoragePath(itemGuid, sourceContentData.ContentHash, sourceContentData.StorageLocation);

                // A missing source is not an error: the task completes without copying anything.
                if (mFileSystem.FileExists(sourceFilename))
                {
                    // The destination keeps the same item and hash and changes only the storage
                    // location.
                    var newFilename = GetStoragePath(itemGuid, sourceContentData.ContentHash, destinationLocation);

                    mFileSystem.CreateDirectoryIfNotExists(newFilename.DirectoryPath);
                    mFileSystem.CopyFile(sourceFilename.FullPath, newFilename.FullPath);
                }
            });
        }

        public Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData)
        {
            return Task.Run(async () =>
            {
                var path = GetStoragePath(contentData.ItemGuid, contentData.ContentHash, contentData.StorageLocation);

                if (mFileSystem.FileExists(path))
                {
                    // The whole file is decompressed into memory and returned as bytes.
                    var contentBytes = await contentData.StorageOptions.ContentMode.GetCompressionService().DecompressFileAsync(mFileSystem, path).ConfigureAwait(false);

                    return DownloadFileContentResult.Successful(contentBytes);
                }

                return DownloadFileContentResult.ContentNotFound;
            });
        }

        public async Task DeleteAllStoredContentForItemAsync(Guid itemGuid)
        {
            // Removes the directory that the path provider maps to this item at
            // StorageLocation.RootFolder.
            await DeleteFolderAsync(itemGuid, StorageLocation.RootFolder).ConfigureAwait(false);
        }

        public async Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation)
        {
            using (await mDeleteLock.AcquireLockAsync().ConfigureAwait(false))
            {
                DeleteFolder(itemGuid, storageLocation);
            }
        }

        private void DeleteFolder(Guid itemGuid, StorageLocation storageLocation)
        {
            var storagePath = GetStoragePathForItem(itemGuid, storageLocation);
            // The provider returns a path relative to the repository, which is resolved here under
            // mRepositoryPath.
            mFileSystem.DeleteDirectory(mRepositoryPath.GetChildDirectoryPath(storagePath));
        }

        private string GetStoragePathForItem(Guid itemGuid, StorageLocation storageLocation)
        {
            return mStoragePathProvider.GetStoragePath(itemGuid, storageLocation);
        }

        private FilePath GetStoragePath(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation)
        {
            // The file path is the repository path combined with the provider's relative path for
            // this item, hash and location.
            return mRepositoryPath.GetFilePath(mStoragePathProvider.GetStoragePath(itemGuid, hash, storageLocation));
        }
    }
}
