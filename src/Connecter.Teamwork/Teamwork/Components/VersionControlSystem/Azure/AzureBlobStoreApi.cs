/*
 * Wraps one Azure Blob Storage container behind async container, listing, existence, upload,
 * download, copy and delete calls. The constructor builds a URL provider from the storage account
 * and container names, and a request service holding the access token and the token-refresh
 * callback. Each operation builds its HTTP request inside a delegate passed to the request
 * service's MakeRequestAsync, optionally with a status-code handler. Uploads are buffered into a
 * MemoryStream first, and its length picks between a single-request upload action and a block
 * upload action.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using Connecter.Compression;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.XML;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    internal class AzureBlobStoreApi
    {
        /// <summary>
        /// Holds the account and container names; every URL this class sends a request to comes
        /// from here.
        /// </summary>
        readonly AzureBlobStoreUrlProvider mUrlProvider;
        /// <summary>
        /// Shared by every operation and every helper action, so all of them use the same token and
        /// refresh callback.
        /// </summary>
        readonly AzureBlobStoreRequestService mRequestService;
        /// <summary>
        /// Requests are created through the XML factory, which is how listing responses come back
        /// as EnumerationResults objects.
        /// </summary>
        readonly IWebRequestFactory mWebRequestFactory = HttpWebRequestFactoryXML.Instance;

        public AzureBlobStoreApi(IHostedTeamworkWorkspace hostedTeamworkWorkspace, AzureBlobStorageData azureBlobStorageData, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshTokenAction)
        {
            mUrlProvider = AzureBlobStoreUrlProvider.PublicApi(azureBlobStorageData.StorageAccountName, azureBlobStorageData.ContainerName);
            mRequestService = new AzureBlobStoreRequestService(hostedTeamworkWorkspace, azureBlobStorageData.AccessToken, refreshTokenAction);
        }

        public async Task CreateContainerAsync()
        {
            try
            {
                // Sends a PUT to the container URL; any failure reaches the caller as an
                // exception.
                await mRequestService.MakeRequestAsync(OnCreateContainerPreparingRequestAsync).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<EnumerationResults> ListBlobsAsync(string prefix)
        {
            // Lists blobs whose names start with the prefix. No status handler is passed, so every
            // error status is left to the request service's default handling.
            return await mRequestService.MakeRequestAsync(async () =>
            {
                // The bearer header is read inside the delegate, so each request uses whatever
                // token the request service holds when the delegate runs.
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetListBlobsInContainerUrl(prefix), mRequestService.GetBearerTokenAuthHeaderValue());

                mRequestService.InitializeRequestHeaders(request);

                return await request.GetResponseAsync<EnumerationResults>().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the directory's full path as the listing prefix.
        /// </summary>
        public Task<EnumerationResults> ListBlobsAsync(WebDirectoryPath directoryPath)
        {
            return ListBlobsAsync(directoryPath.FullPath);
        }

        /// <summary>
        /// Tests existence by sending a GET to the blob's metadata URL and ignoring the body.
        /// </summary>
        public async Task<bool> FileExistsAsync(WebFilePath blobName)
        {
            return await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetBlobMetadataUrl(blobName), mRequestService.GetBearerTokenAuthHeaderValue());

                mRequestService.InitializeRequestHeaders(request);

                await request.SendAsync().ConfigureAwait(false);

                // Reached only when the send completes, so returning true means the metadata
                // request succeeded.
                return true;
            }, httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(false) : HandleErrorResult.Throw<bool>()).ConfigureAwait(false);
        }

        public async Task UploadFileAsync(WebFilePath blobName, byte[] data)
        {
            // The MemoryStream wraps the given array, and the upload is awaited inside the using
            // block, so the stream is disposed only after the upload finishes.
            using (var uploadStream = new MemoryStream(data))
            {
                // Content over the 4 MB check goes to the block upload, and smaller content is
                // sent as a single blob upload.
                if (uploadStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(blobName, uploadStream).ConfigureAwait(false);
                }
                else
                {
                    await UploadSmallFileAsync(blobName, uploadStream).ConfigureAwait(false);
                }
            }
        }

        public async Task UploadFileAsync(WebFilePath blobName, Stream stream)
        {
            // Buffers the input into a MemoryStream, so its length can be tested and both upload
            // actions get the type they require.
            using (var uploadStream = await stream.ToMemoryStreamAsync().ConfigureAwait(false))
            {
                if (uploadStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(blobName, uploadStream).ConfigureAwait(false);
                }
                else
                {
                    await UploadSmallFileAsync(blobName, uploadStream).ConfigureAwait(false);
                }
            }
        }

        public async Task UploadFileAsync(WebFilePath blobName, Stream contentStream, ICompressionService compressionService)
        {
            using (var compressedStream = new MemoryStream())
            {
                // The compressed bytes are what gets uploaded, so the size check below uses the
                // compressed length, not the length of the original content.
                await compressionService.CompressAsync(contentStream, compressedStream).ConfigureAwait(false);

                // Writing leaves the position at the end; rewinding puts it at the first
                // compressed byte before the stream is handed on.
                compressedStream.Position = 0;

                if (compressedStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(blobName, compressedStream).ConfigureAwait(false);
                }
                else
                {
                    await UploadSmallFileAsync(blobName, compressedStream).ConfigureAwait(false);
                }
            }
        }

        public async Task<DownloadFileContentResult> DownloadFileAsync(WebFilePath blobName)
        {
            return await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetBlobUrl(blobName), mRequestService.GetBearerTokenAuthHeaderValue());

                mRequestService.InitializeRequestHeaders(request);

                // Reads the whole response body into a byte array, which is wrapped as a
                // successful result.
                var dataBytes = await request.SendAsync(rspStream => rspStream.GetDataAsync()).ConfigureAwait(false);

                return DownloadFileContentResult.Successful(dataBytes);
            }, httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult.Throw<DownloadFileContentResult>()).ConfigureAwait(false);
        }

        public async Task<DownloadFileContentResult> DownloadFileAsync(WebFilePath blobName, ICompressionService compressionService)
        {
            return await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetBlobUrl(blobName), mRequestService.GetBearerTokenAuthHeaderValue());

                mRequestService.InitializeRequestHeaders(request);

                // The response stream is passed straight to the decompressor, so the returned
                // bytes are the decompressed content.
                var dataBytes = await request.SendAsync(
                        async rspStream => await compressionService.DecompressAsync(rspStream).ConfigureAwait(false))
                        .ConfigureAwait(false);

                return DownloadFileContentResult.Successful(dataBytes);
            }, httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult.Throw<DownloadFileContentResult>()).ConfigureAwait(false);
        }

        /// <summary>
        /// Deleting a blob that does not exist is not an error: a 404 is swallowed and other
        /// failures are rethrown.
        /// </summary>
        public async Task DeleteFileAsync(WebFilePath blobName)
        {
            await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateDeleteRequestWithAuthorization(mUrlProvider.GetBlobUrl(blobName), mRequestService.GetBearerTokenAuthHeaderValue());

                mRequestService.InitializeRequestHeaders(request);

                await request.SendAsync().ConfigureAwait(false);
            }, httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw()).ConfigureAwait(false);
        }

        public async Task DeleteFolderAsync(WebDirectoryPath FolderPath)
        {
            // Passes this instance to the action, so the folder deletion can call back into this
            // API's own operations along with the shared URL provider, request service and
            // factory.
            var deleteFolderAction = new DeleteFolderAction(this, mUrlProvider, mRequestService, mWebRequestFactory, new DeleteFolderActionParams(FolderPath));
            await deleteFolderAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies on the server side: a PUT to the destination blob names the source blob's URL in
        /// a header.
        /// </summary>
        public async Task CopyFileAsync(WebFilePath srcBlobName, WebFilePath destBlobName)
        {
            await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreatePutRequestWithAuthorization(mUrlProvider.GetBlobUrl(destBlobName), mRequestService.GetBearerTokenAuthHeaderValue());

                // The request carries no body, so the content length is set to zero.
                request.ContentLength = 0;

                mRequestService.InitializeRequestHeaders(request);

                // Added after InitializeRequestHeaders, so the copy source sits alongside the
                // standard headers.
                request.Headers.Add("x-ms-copy-source", mUrlProvider.GetBlobUrl(srcBlobName));

                await request.SendAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public Task<string> ShareFileAsync(WebFilePath blobName)
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Sends the whole stream as one blob upload through the single-request upload action.
        /// </summary>
        async Task UploadSmallFileAsync(WebFilePath blobName, MemoryStream contentStream)
        {
            var uploadBlobAction = new UploadBlobAction(mUrlProvider, mRequestService, mWebRequestFactory, new UploadBlobActionParams(blobName, contentStream));

            await uploadBlobAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Hands the stream to the action that uploads it in blocks; it is used for content over
        /// the 4 MB check.
        /// </summary>
        async Task UploadLargeFileAsync(WebFilePath blobName, MemoryStream contentStream)
        {
            var uploadBlobInBlocksAction = new UploadBlobInBlocksAction(mWebRequestFactory, mUrlProvider, mRequestService, new UploadBlobActionParams(blobName, contentStream));

            await uploadBlobInBlocksAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Kept as a separate method because CreateContainerAsync passes it to MakeRequestAsync as
        /// the request delegate.
        /// </summary>
        async Task OnCreateContainerPreparingRequestAsync()
        {
            var request = mWebRequestFactory.CreatePutRequestWithAuthorization(mUrlProvider.GetContainerUrl(), mRequestService.GetBearerTokenAuthHeaderValue());

            mRequestService.InitializeRequestHeaders(request);

            await request.SendAsync().ConfigureAwait(false);
        }
    }
}
