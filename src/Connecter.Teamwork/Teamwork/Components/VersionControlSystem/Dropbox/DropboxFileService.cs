/*
 * Wraps Dropbox API calls for listing, checking, uploading, downloading, copying, sharing and
 * deleting files. Every call opens a fresh DropboxClient through WithClientAsync, which turns auth
 * failures, and in its generic form bad-input failures, into the program's own exceptions. Every
 * upload overload ends in UploadFileCoreAsync: byte arrays become memory streams, and optional
 * compression writes into a memory buffer first. Content below 16,000,000 bytes then goes up in
 * one request, while larger content goes through an upload session with up to three attempts,
 * halving the chunk size after each failure. Downloads buffer the whole body, optionally
 * decompress it, and turn path errors into a not-found result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Common;
using Connecter.Compression;
using Connecter.IO;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    /// <summary>
    /// Service that encapsulates operations with files using Dropbox API
    /// </summary>
    internal static class DropboxFileService
    {
        #region Private fields

        /// <summary>
        /// Number of attempts the chunked upload makes before the last failure propagates; each
        /// retry restarts the whole session from the first byte of the stream.
        /// </summary>
        private const int UploadFileIterationsCount = 3;
        /// <summary>
        /// 16,000,000 bytes in decimal units. Content shorter than this goes up in one request,
        /// anything at or above it uses an upload session, and it is also the chunk size of the
        /// first session attempt.
        /// </summary>
        private const int DefaultFileChunkSize = 16 * 1000 * 1000;

        #endregion
        #region Public static methods

        /// <summary>
        /// Get all storage items within the Dropbox folder
        /// </summary>
        /// <param name="oauth2AccessToken">Dropbox access token</param>
        /// <param name="path">Path to the Dropbox folder to be queried for storage items</param>
        /// <param name="options">Options to specify filtering and token when enumerating items in storage</param>
        public static async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(
            string                 oauth2AccessToken,
            WebDirectoryPath       path,
            ListDropboxItemOptions options)
        {
            // An empty string asks Dropbox for the root, so a null or empty path lists the top
            // level; otherwise the path is sent with its leading slash. The listing is one level
            // deep and includes mounted folders.
            var listArg = new ListFolderArg(
                path:                            path.IsNullOrEmpty() ? string.Empty : path.FullPathStartingWithSlashPrefix,
                recursive:                       false,
                includeMediaInfo:                false,
                includeDeleted:                  options.IncludeDeletedItems(),
                includeHasExplicitSharedMembers: false,
                includeMountedFolders:           true);

            var items = await WithClientAsync(oauth2AccessToken, async client =>
            {
                var result = await client.Files.ListFolderAsync(listArg).ConfigureAwait(false);
                // Entries that TryCreateStorageItem cannot map come back as null and are dropped.
                // That covers deleted entries requested through the options and, when only files
                // are wanted, folders. The array is built inside the lambda, before the client is
                // disposed.
                return result
                    .Entries
                    .Select(e => TryCreateStorageItem(e, options.GetFilesOnly()))
                    .Where(i => i != null)
                    .ToArray();
            })
                .ConfigureAwait(false);

            return items;
        }

        /// <summary>
        /// Get a value indicating whether a file exists at the specified path
        /// </summary>
        public static async Task<bool> FileExistsAsync(string oauth2AccessToken, string filePath)
        {
            var metadata = await TryGetFileMetaAsync(oauth2AccessToken, filePath)
                .ConfigureAwait(false);

            // A null metadata covers both a missing path and a path that holds something other
            // than a file, since TryGetFileMetaAsync returns only the file view of the entry.
            return (metadata != null) && metadata.IsFile && !metadata.IsDeleted;
        }

        /// <summary>
        /// Try to get a file metadata at the specified path
        /// </summary>
        public static async Task<FileMetadata> TryGetFileMetaAsync(string oauth2AccessToken, string filePath)
        {
            // The lookup runs through WithClientAsync so token errors are translated, while the
            // not-found case is handled inside the lambda.
            return await WithClientAsync(oauth2AccessToken, async client =>
            {
                try
                {
                    var metadata = await client.Files.GetMetadataAsync(filePath).ConfigureAwait(false);

                    // AsFile yields null when the entry is a folder or another non-file kind, so
                    // callers get null rather than an exception for those.
                    return metadata.AsFile;
                }
                catch (ApiException<GetMetadataError> ex) when(ex.ErrorResponse.IsPath && ex.ErrorResponse.AsPath.Value.IsNotFound)
                {
                    // Only a not-found path lookup is turned into null; other metadata errors,
                    // such as a malformed path, still propagate.
                    return null;
                }
            })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Upload file to Dropbox
        /// </summary>
        public static async Task<FileMetadata> UploadFileAsync(
            string            oauth2AccessToken,
            string            dropboxPath,
            byte[]            data,
            CancellationToken cancellation)
        {
            // The memory stream wraps the caller's array without compression; it stays open until
            // the upload finishes because the await sits inside the using block.
            using (var stream = new MemoryStream(data))
            {
                return await UploadFileCoreAsync(
                    oauth2AccessToken,
                    stream,
                    dropboxPath,
                    new DummyProgress(),
                    cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Upload file to Dropbox with compression
        /// </summary>
        public static Task<FileMetadata> UploadFileAsync(
            string                oauth2AccessToken,
            string                dropboxPath,
            byte[]                data,
            ICompressionService   compressionService,
            CancellationToken     cancellation)
        {
            // Passing a no-op progress sink lets the shared upload path report progress
            // unconditionally.
            return UploadFileAsync(
                oauth2AccessToken,
                dropboxPath,
                data,
                compressionService,
                new DummyProgress(),
                cancellation);
        }

        /// <summary>
        /// Upload file to Dropbox with compression and progress indication
        /// </summary>
        public static async Task<FileMetadata> UploadFileAsync(
            string                                  oauth2AccessToken,
            string                                  dropboxPath,
            byte[]                                  data,
            ICompressionService                     compressionService,
            IProgress<StoreFileContentProgressData> uploadProgress,
            CancellationToken                       cancellation)
        {
            // The wrapping stream is disposed only after the compressed upload has completed.
            using (var stream = new MemoryStream(data))
            {
                return await UploadFileAsync(
                    oauth2AccessToken,
                    dropboxPath,
                    stream,
                    compressionService,
                    uploadProgress,
                    cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Upload file from a stream to Dropbox
        /// </summary>
        public static Task<FileMetadata> UploadFileAsync(
            string            oauth2AccessToken,
            string            dropboxPath,
            Stream            stream,
            CancellationToken cancellation)
        {
            // The stream is read from position 0 whatever its current position, since both upload
            // paths rewind it before reading.
            return UploadFileCoreAsync(
                oauth2AccessToken,
                stream,
                dropboxPath,
                new DummyProgress(),
                cancellation);
        }

        /// <summary>
        /// Upload file from a stream to Dropbox with compression
        /// </summary>
        public static Task<FileMetadata> UploadFileAsync(
            string              oauth2AccessToken,
            string              dropboxPath,
            Stream              stream,
            ICompressionService compressionService,
            CancellationToken   cancellation)
        {
            return UploadFileAsync(
                oauth2AccessToken,
                dropboxPath,
                stream,
                compressionService,
                new DummyProgress(),
                cancellation);
        }

        /// <summary>
        /// Upload file from a stream to Dropbox with compression and progress indication
        /// </summary>
        public static async Task<FileMetadata> UploadFileAsync(
            string                                  oauth2AccessToken,
            string                                  filePath,
            Stream                                  stream,
            ICompressionService                     compressionService,
            IProgress<StoreFileContentProgressData> uploadProgress,
            CancellationToken                       cancellation)
        {
            FileMetadata fileMetadata = null;

            using (var compressedStream = new MemoryStream())
            {
                // The whole compressed output is buffered in memory, so the size threshold in
                // UploadFileCoreAsync applies to the compressed length, not the original one.
                await compressionService.CompressAsync(stream, compressedStream).ConfigureAwait(false);

                compressedStream.Position = 0;

                fileMetadata = await UploadFileCoreAsync(
                    oauth2AccessToken,
                    compressedStream,
                    filePath,
                    uploadProgress,
                    cancellation).ConfigureAwait(false);
            }

            return fileMetadata;
        }

        /// <summary>
        /// Download a file from Dropbox
        /// </summary>
        public static Task<DownloadFileContentResult> DownloadFileAsync(string oauth2AccessToken, string filePath)
        {
            return WithClientAsync(oauth2AccessToken, async client =>
            {
                try
                {
                    // The response, its content stream and the output buffer are each disposed
                    // when the block ends, after the bytes have been copied into an array.
                    using (var response = await client.Files.DownloadAsync(filePath).ConfigureAwait(false))
                    using (var stream   = await response.GetContentAsStreamAsync().ConfigureAwait(false))
                    using (var output   = new MemoryStream())
                    {
                        await stream.CopyToAsync(output).ConfigureAwait(false);

                        // The full file body is held in memory as a single array.
                        return DownloadFileContentResult.Successful(output.ToArray());
                    }
                }
                catch (ApiException<DownloadError> ex) when (ex.ErrorResponse.IsPath)
                {
                    // Any path error, not only not-found, is reported as missing content; other
                    // download errors propagate through WithClientAsync.
                    return DownloadFileContentResult.ContentNotFound;
                }
            });
        }

        /// <summary>
        /// Download a file from Dropbox with decompression
        /// </summary>
        public static Task<DownloadFileContentResult> DownloadFileAsync(string oauth2AccessToken, string filePath, ICompressionService compressionService)
        {
            return WithClientAsync<DownloadFileContentResult>(oauth2AccessToken, async client =>
            {
                try
                {
                    using (var response = await client.Files.DownloadAsync(filePath).ConfigureAwait(false))
                    using (var stream   = await response.GetContentAsStreamAsync().ConfigureAwait(false))
                    {
                        // Decompression reads straight from the response stream, so the compressed
                        // body is not buffered here; the decompressed bytes come back as one
                        // array.
                        byte[] data = await compressionService.DecompressAsync(stream).ConfigureAwait(false);

                        return DownloadFileContentResult.Successful(data);
                    }
                }
                catch (ApiException<DownloadError> ex) when (ex.ErrorResponse.IsPath)
                {
                    return DownloadFileContentResult.ContentNotFound;
                }
            });
        }

        /// <summary>
        /// Copy a file within Dropbox
        /// </summary>
        public static Task CopyFileAsync(string oauth2AccessToken, string srcFilePath, string destFilePath)
        {
            // The relocation result returned by the API is not passed on; the caller can observe
            // only completion or failure.
            return WithClientAsync(oauth2AccessToken, client => client.Files.CopyV2Async(srcFilePath, destFilePath, false, false, false));
        }

        /// <summary>
        /// Share a file on Dropbox
        /// </summary>
        public static async Task<string> ShareFileAsync(string oauth2AccessToken, string dropboxPath)
        {
            return await WithClientAsync(oauth2AccessToken, async client =>
            {
                // Creation is tried first, and any API error from it is kept rather than thrown so
                // the method can fall back to a link that already exists.
                SharedLinkMetadata link = null;
                ApiException<CreateSharedLinkWithSettingsError> exception = null;

                try
                {
                    link = await client
                        .Sharing
                        .CreateSharedLinkWithSettingsAsync(new CreateSharedLinkWithSettingsArg(
                            dropboxPath, new SharedLinkSettings(RequestedVisibility.Public.Instance)))
                        .ConfigureAwait(false);
                }
                catch(ApiException<CreateSharedLinkWithSettingsError> ex)
                {
                    exception = ex;
                }

                if(exception != null)
                {
                    // A failed creation, such as when a link already exists for the path, leads to
                    // listing the links already present for that path.
                    var result = await client
                        .Sharing
                        .ListSharedLinksAsync(new ListSharedLinksArg(dropboxPath))
                        .ConfigureAwait(false);

                    // Only a link whose resolved visibility is public is accepted; links with any
                    // other visibility are ignored.
                    link = result.Links.FirstOrDefault(l => l.LinkPermissions.ResolvedVisibility == ResolvedVisibility.Public.Instance);

                    if(link == null)
                    {
                        // With no public link available, the original creation error is thrown
                        // rather than anything from the listing call.
                        throw exception;
                    }
                }

                // Swaps the dl=0 query for raw=1 so the link serves the file content rather than a
                // preview page; a URL without that exact text is returned unchanged.
                return link.Url.Replace("?dl=0", "?raw=1");
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the folder together with its contents; a path that is already absent counts as
        /// success, so repeated calls do not fail.
        /// </summary>
        public static Task DeleteFolderAsync(string oauth2AccessToken, string folderPath)
        {
            return WithClientAsync(oauth2AccessToken, async client =>
            {
                try
                {
                    await client.Files.DeleteV2Async(new DeleteArg(folderPath)).ConfigureAwait(false);
                }
                catch (ApiException<DeleteError> apiEx) when (IsPathNotFoundError(apiEx))
                {
                    // Ignore gracefully if the path is not found
                }
            });
        }

        /// <summary>
        /// Sends the same delete request as DeleteFolderAsync, since the Dropbox delete call
        /// accepts either kind of path; a missing path is again ignored.
        /// </summary>
        public static Task DeleteFileAsync(string oauth2AccessToken, string filePath)
        {
            return WithClientAsync(oauth2AccessToken, async client =>
            {
                try
                {
                    await client.Files.DeleteV2Async(new DeleteArg(filePath)).ConfigureAwait(false);
                }
                catch (ApiException<DeleteError> apiEx) when (IsPathNotFoundError(apiEx))
                {
                    // Ignore gracefully if the path is not found
                }
            });
        }

        #endregion
        #region Private static methods

        /// <summary>
        /// Chooses between a one-request upload and a session upload by the stream's length, so the
        /// stream must support Length.
        /// </summary>
        private static async Task<FileMetadata> UploadFileCoreAsync(
            string                                  oauth2AccessToken,
            Stream                                  stream,
            string                                  filePath,
            IProgress<StoreFileContentProgressData> uploadProgress,
            CancellationToken                       cancellation)
        {
            FileMetadata fileMetadata = null;

            // For example, 15,999,999 bytes takes the single request, while exactly 16,000,000
            // bytes takes the session path.
            if (stream.Length < DefaultFileChunkSize)
            {
                fileMetadata = await UploadWholeFileAsync(
                    oauth2AccessToken,
                    filePath,
                    stream).ConfigureAwait(false);

                // The single-request path reports progress once, as complete, after the upload
                // returns.
                uploadProgress.Report(new StoreFileContentProgressData(stream.Length, stream.Length));
            }
            else
            {
                // The chunked path reports after every chunk itself, so nothing is reported here.
                fileMetadata = await UploadFileInChunksAsync(
                    oauth2AccessToken,
                    filePath,
                    stream,
                    uploadProgress,
                    cancellation).ConfigureAwait(false);
            }

            return fileMetadata;
        }

        private static Task<FileMetadata> UploadWholeFileAsync(string oauth2AccessToken, string filePath, Stream stream)
        {
            return WithClientAsync(oauth2AccessToken, async client =>
            {
                // Rewinds so the copy below starts from the first byte, regardless of where the
                // caller left the stream.
                stream.Position = 0;

                using (var memoryStream = new MemoryStream())
                {
                    // The content is copied into a fresh buffer rewound to 0, which becomes the
                    // request body. Overwrite mode replaces any existing file at the path, and
                    // autorename is off, so the name is kept.
                    await stream.CopyToAsync(memoryStream).ConfigureAwait(false);

                    memoryStream.Position = 0;

                    return await client.Files.UploadAsync(
                        filePath,
                        mode:       WriteMode.Overwrite.Instance,
                        autorename: false,
                        clientModified: null,
                        mute:       false,
                        propertyGroups: null,
                        body:       memoryStream).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Sends the stream through a Dropbox upload session, opening a new session on each attempt
        /// and returning the metadata from the final commit.
        /// </summary>
        private static async Task<FileMetadata> UploadFileInChunksAsync(
            string                                  oauth2AccessToken,
            string                                  filePath,
            Stream                                  stream,
            IProgress<StoreFileContentProgressData> uploadProgress,
            CancellationToken                       cancellation)
        {
            FileMetadata fileMetadata = null;
            // Captured by the lambda below and reset on retry, so reported progress restarts from
            // zero when an attempt is repeated.
            Int64 uploadedSize = 0;
            // Halved after each failed attempt: 16,000,000, then 8,000,000, then 4,000,000 bytes.
            Int32 fileChunkSize = DefaultFileChunkSize;

            for (var n = 0; n < UploadFileIterationsCount; n++)
            {
                // Every attempt rereads the stream from the start because a failed session is not
                // resumed here.
                stream.Position = 0;

                try
                {
                    await WithClientAsync(oauth2AccessToken, async client =>
                    {
                        // With 40,000,000 bytes and 16,000,000-byte chunks this gives ceil(2.5) =
                        // 3 chunks: start, one append, then finish. The length is at least the
                        // starting chunk size, and the count is kept at 2 or more so the session
                        // is always finished, even if the last chunk is empty.
                        var numberOfChunks = Math.Max(2, (int)Math.Ceiling((double) stream.Length / (double) fileChunkSize));
                        // One buffer per attempt, sized to that attempt's chunk size and reused
                        // for every chunk within it.
                        var buffer = new byte[fileChunkSize];

                        string sessionId = null;

                        for (int i = 0; i < numberOfChunks; i++)
                        {
                            // Cancellation is checked before each chunk, and the resulting
                            // exception escapes the retry loop unchanged.
                            cancellation.ThrowIfCancellationRequested();

                            var readCount = await stream.ReadAsync(buffer, 0, fileChunkSize).ConfigureAwait(false);

                            // The buffer is sliced by readCount, so a short final read sends only
                            // the bytes actually read.
                            using (var memoryStream = new MemoryStream(buffer, 0, readCount))
                            {
                                uploadedSize += memoryStream.Length;

                                // The first chunk opens the session and carries data, so it needs
                                // no cursor.
                                if (i == 0)
                                {
                                    // Start a new upload session
                                    var uploadSessionResult = await client.Files.UploadSessionStartAsync(body: memoryStream).ConfigureAwait(false);

                                    sessionId = uploadSessionResult.SessionId;
                                }
                                else
                                {
                                    // The offset is the byte count already sent, computed as chunk
                                    // size times index: with 16,000,000-byte chunks, the third
                                    // chunk (i = 2) starts at 32,000,000. This relies on every
                                    // earlier read having filled the buffer.
                                    var cursor = new UploadSessionCursor(sessionId, (UInt64) fileChunkSize * (UInt64) i);

                                    // The last chunk commits the session to filePath with
                                    // overwrite, producing the metadata the method returns.
                                    if (i == numberOfChunks - 1)
                                    {
                                        // This is the last chunk - finish upload
                                        var commitInfo = new CommitInfo(
                                            path:           filePath,
                                            mode:           WriteMode.Overwrite.Instance,
                                            autorename:     false,
                                            clientModified: null,
                                            mute:           false,
                                            propertyGroups: null);

                                        fileMetadata = await client.Files.UploadSessionFinishAsync(cursor, commitInfo, memoryStream).ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        // Middle chunks are appended to the open session without
                                        // committing it.
                                        await client.Files.UploadSessionAppendV2Async(cursor, body: memoryStream).ConfigureAwait(false);
                                    }
                                }
                            }

                            // The progress total is the full stream length, reported after every
                            // chunk in the attempt.
                            uploadProgress.Report(new StoreFileContentProgressData(uploadedSize, stream.Length));
                        }
                    })
                        .ConfigureAwait(false);

                    // A successful attempt leaves the retry loop at once.
                    break;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown before the general handler so it is never retried.
                    throw;
                }
                catch (Exception)
                {
                    // On the third failed attempt, the exception from that attempt propagates to
                    // the caller.
                    if (n == UploadFileIterationsCount - 1)
                        throw;

                    uploadedSize = 0;
                    // Retries use half-sized chunks: 40,000,000 bytes needs 3 chunks at
                    // 16,000,000, 5 at 8,000,000 and 10 at 4,000,000.
                    fileChunkSize /= 2;
                }
            }

            // Set only by the session finish call on the successful attempt.
            return fileMetadata;
        }

        /// <summary>
        /// Runs an action against a new client that is disposed afterwards; token failures become
        /// the program's own exceptions, and all other errors pass through unchanged.
        /// </summary>
        private static async Task WithClientAsync(string oauth2AccessToken, Func<DropboxClient, Task> asyncAction)
        {
            using (var client = new DropboxClient(oauth2AccessToken))
            {
                try
                {
                    await asyncAction(client).ConfigureAwait(false);
                }
                catch (AuthException ex)
                {
                    // Uses a fixed message, whereas the generic overload passes the SDK message
                    // on.
                    throw new AuthenticationException("Invalid Dropbox token", ex);
                }
                catch (ApiException<global::Dropbox.Api.Auth.AuthError> ex)
                {
                    // ProcessAuthError throws in every case, so the caller receives its
                    // InvalidTokenException or DropboxException.
                    ProcessAuthError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as the non-generic version, but it returns the action's result. The client is
        /// disposed inside the try, so it is released before any catch runs, and bad-input errors
        /// are mapped too.
        /// </summary>
        private static async Task<T> WithClientAsync<T>(string oauth2AccessToken, Func<DropboxClient, Task<T>> asyncAction)
        {
            try
            {
                using (var client = new DropboxClient(oauth2AccessToken))
                {
                    return await asyncAction(client).ConfigureAwait(false);
                }
            }
            catch (AuthException ex)
            {
                throw new AuthenticationException(ex.Message, ex);
            }
            catch (ApiException<global::Dropbox.Api.Auth.AuthError> ex)
            {
                ProcessAuthError(ex);
                throw;
            }
            catch(BadInputException ex)
            {
                // The SDK's bad-input error becomes a DropboxException with the same message,
                // keeping the original as the inner exception.
                throw new DropboxException(ex.Message, ex);
            }
        }

        #endregion
        #region Private static methods

        private static Boolean IsPathNotFoundError(ApiException<DeleteError> ex)
        {
            // AsPathLookup is null when the delete failed for another reason, and the null check
            // lets those errors keep propagating.
            DeleteError.PathLookup pathLookup = ex.ErrorResponse.AsPathLookup;
            return (pathLookup != null) && pathLookup.Value.IsNotFound;
        }

        /// <summary>
        /// Always throws: an invalid access token becomes InvalidTokenException, and every other
        /// auth error becomes a DropboxException with the SDK message. Neither keeps the original
        /// exception as its inner exception.
        /// </summary>
        private static void ProcessAuthError(ApiException<global::Dropbox.Api.Auth.AuthError> ex)
        {
            if(ex.ErrorResponse.IsInvalidAccessToken)
            {
                throw new InvalidTokenException("Invalid Access token");
            }

            throw new DropboxException(ex.Message);
        }

        /// <summary>
        /// Maps a listing entry to the program's model: files always, folders only when the caller
        /// did not restrict the listing to files, and anything else, such as deleted entries, to
        /// null.
        /// </summary>
        private static StorageItem TryCreateStorageItem(Metadata metadata, bool getFilesOnly)
        {
            if(metadata.IsFile)
            {
                var fileMetadata = metadata.AsFile;

                // Files carry the server-side modified time and size, with the size narrowed from
                // unsigned to signed 64-bit.
                return new StorageFile(
                    new WebFilePath(metadata.PathDisplay),
                    false,
                    fileMetadata.ServerModified,
                    (Int64) fileMetadata.Size);
            }

            if (!getFilesOnly && metadata.IsFolder)
            {
                // Folder entries get DateTime.MinValue as their time, because Dropbox folder
                // metadata carries no modified time.
                return new StorageFolder(
                    new WebDirectoryPath(metadata.PathDisplay),
                    false,
                    DateTime.MinValue);
            }

            return null;
        }

        #endregion
        #region Auxiliary classes

        /// <summary>
        /// A no-op progress sink used by the overloads that take no progress argument, so the
        /// upload code never needs a null check.
        /// </summary>
        private class DummyProgress : IProgress<StoreFileContentProgressData>
        {
            #region IProgress<StoreFileContentProgressData> methods

            public void Report(StoreFileContentProgressData value)
            {
            }

            #endregion
        }

        #endregion
    }
}
