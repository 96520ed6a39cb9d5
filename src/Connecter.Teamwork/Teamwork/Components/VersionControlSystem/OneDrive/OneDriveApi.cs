using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Connecter.Authentication;
using Connecter.AzureAD;
using Connecter.Compression;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.JSON;

namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    /// <summary>
    ///     Api to retrieve the list of items from a OneDrive folder
    /// </summary>
    internal class OneDriveApi : IOneDriveApi
	{        
        private readonly IWebRequestFactory mWebRequestFactory = HttpWebRequestFactoryJSON.Instance;
        private readonly IRequestService mRequestService;

        /// <summary>
        ///    Ctor
        /// </summary>
        /// <param name="hostedTeamworkWorkspace"></param>
        /// <param name="accessToken"></param>
        /// <param name="refreshCredentialsAction"></param>
        public OneDriveApi(IHostedTeamworkWorkspace hostedTeamworkWorkspace, AccessTokenData accessToken, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction)
        {
            mRequestService = new RequestService(hostedTeamworkWorkspace, accessToken, refreshCredentialsAction);
        }

        /// <summary>
        ///     Lists the items of the specified OneDrive folder
        /// </summary>
        /// <param name="directoryPath">The Directory we want to list</param>
        /// <returns></returns>
        public async Task<ListOneDriveItemsResult> ListItemsAsync(WebDirectoryPath directoryPath)
        {
            return await mRequestService.MakeRequestAsync(async () =>
            {
                // The folder id is resolved inside the request, so a missing folder's 404 from the
                // id lookup is mapped to FolderNotFound below as well.
                var folderID = await GetItemIdAsync(directoryPath.ToWebResourcePath()).ConfigureAwait(false);

                var rsp = await mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetFolderChildrenUrl(folderID),
                                        mRequestService.GetBearerTokenAuthHeaderValue())
                                                  .GetResponseAsync<OneDriveListItemsApiResult>().ConfigureAwait(false);

                // Each listed item is tagged with the directory it was listed from, so callers can
                // build its full path without another request.
                foreach (var item in rsp.Value)
                {
                    item.ParentDirectoryPath = directoryPath;
                }

                return ListOneDriveItemsResult.Successful(rsp.Value);
            }, httpStatusCode =>
            {
                // Not found -> the folder does not exist
                return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(ListOneDriveItemsResult.FolderNotFound) : HandleErrorResult<ListOneDriveItemsResult>.Throw();
            }).ConfigureAwait(false);
        }

      /// <summary>
        ///     Determines whether the specified file exists in OneDrive
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Task<bool> FileExistsAsync(WebResourcePath path)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                // Create the request
                var webRequest = this.mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetFullItemUrl(path), mRequestService.GetBearerTokenAuthHeaderValue());

                // The response body is not read; reaching this point without an error status is
                // enough to count the file as present.
                await webRequest.SendAsync().ConfigureAwait(false);

                return true;
            }, httpStatusCode =>
            {
                // Not found -> the file does not exist => return false
                // All other statuses => Throw the exception
                return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(false ) : HandleErrorResult<bool>.Throw();
            });
        }

        /// <summary>
        ///     Uploads the file
        /// </summary>
        /// <param name="contentStream">The content stream of a file</param>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task UploadFileAsync(Stream contentStream, WebResourcePath path)
        {
            // The whole input is buffered in memory so its length is known before choosing the
            // upload route and so the body can be resent if a request is repeated.
            using (var memoryStream = await contentStream.ToMemoryStreamAsync().ConfigureAwait(false))
            {
                // Rewinds the buffer, which may sit at its end after being filled from the source
                // stream.
                memoryStream.Position = 0;
                // Content above 4 MB goes through an upload session in chunks; smaller content is
                // sent in one PUT request.
                if (memoryStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(path, memoryStream).ConfigureAwait(false);
                    return;
                }

                await UploadSmallFileAsync(path, memoryStream).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Uploads the file and handles compression if necessary
        /// </summary>
        /// <param name="contentStream">The content stream of a file</param>
        /// <param name="path"></param>
        /// <param name="compressionService">Compression type to use while saving the file to the cloud storage</param>
        /// <returns></returns>
        public async Task UploadFileAsync(Stream contentStream, WebResourcePath path, ICompressionService compressionService)
        {
            // The size check applies to the compressed length, so a large source that compresses
            // below 4 MB is sent in a single request.
            using (var compressedStream = new MemoryStream())
            {
                await compressionService.CompressAsync(contentStream, compressedStream).ConfigureAwait(false);
                // Compression leaves the position at the end of the written data; rewinding lets
                // the upload read from the start.
                compressedStream.Position = 0;
                if (compressedStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(path, compressedStream).ConfigureAwait(false);
                    return;
                }

                await UploadSmallFileAsync(path, compressedStream).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Copies a file 
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="destFilePath"></param>
        /// <returns></returns>
        public Task CopyFilesAsync(WebResourcePath srcFilePath, WebResourcePath destFilePath)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                var srcFileItemInfo = await GetItemInfoAsync(srcFilePath).ConfigureAwait(false);
                // The copy request needs the destination folder's id rather than its path, so the
                // parent of the destination is resolved first; a missing parent folder surfaces as
                // an error from this lookup.
                var destinationParentFolderItemInfo = await GetItemInfoAsync(destFilePath.Parent).ConfigureAwait(false);

                var webRequest = mWebRequestFactory.CreatePostRequestWithAuthorization(OneDriveUrlProvider.GetCreateCopyFileUrl(srcFileItemInfo.ID),
                                        mRequestService.GetBearerTokenAuthHeaderValue(), new
                                        {
                                            parentReference = new
                                            {
                                                id = destinationParentFolderItemInfo.ID,
                                                driveId = srcFileItemInfo.ParentReference.DriveId
                                            },
                                            name = destFilePath.Name
                                        });

                // Only sends the copy request; nothing here waits for the copy itself to finish or
                // reports its outcome.
                await webRequest.SendAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        ///     Downloads a file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath path)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                var fileBytes = await mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetContentDownloadUrl(path),
                                        mRequestService.GetBearerTokenAuthHeaderValue()).SendAsync(async rspStream =>
                {
                    return await rspStream.GetDataAsync().ConfigureAwait(false);
                })
                .ConfigureAwait(false);

                return DownloadFileContentResult.Successful(fileBytes);
            }, statusCode =>
            {
                // A missing file yields ContentNotFound instead of an exception.
                return statusCode == HttpStatusCode.NotFound ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult<DownloadFileContentResult>.Throw();
            });
        }

        /// <summary>
        ///     Downloads a file and decompresses if needed.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="compressionService">Compression type to use while decompressing the file downloaded from the cloud storage</param>
        /// <returns></returns>
        public Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath path, ICompressionService compressionService)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                var fileBytes = await mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetContentDownloadUrl(path),
                                        mRequestService.GetBearerTokenAuthHeaderValue()).SendAsync(async rspStream =>
                {
                    // The response stream is decompressed as it is read, so the returned bytes are
                    // the original content, not the stored form.
                    return await compressionService.DecompressAsync(rspStream).ConfigureAwait(false);
                })
                .ConfigureAwait(false);

                return DownloadFileContentResult.Successful(fileBytes);
            }, statusCode =>
            {

                return statusCode == HttpStatusCode.NotFound ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult<DownloadFileContentResult>.Throw();
            }
            );
        }

        /// <summary>
        ///     Deletes a file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Task DeleteItemAsync(WebResourcePath path)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                var webRequest = this.mWebRequestFactory.CreateDeleteRequestWithAuthorization(OneDriveUrlProvider.GetFullItemUrl(path), mRequestService.GetBearerTokenAuthHeaderValue());

                await webRequest.SendAsync().ConfigureAwait(false);
            }, httpStatusCode =>
            {
                // Deleting an item that does not exist is treated as success, so repeated deletes
                // never fail on a 404.
                return httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw();
            });
        }

        /// <summary>
        ///     Shares the file and returns its download url
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Task<string> ShareFileAsync(WebResourcePath path)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {

                // A link can only be created for an item id, so the path is resolved to its id
                // first.
                var itemId = await this.GetItemIdAsync(path).ConfigureAwait(false);
                var webRequest = this.mWebRequestFactory.CreatePostRequestWithAuthorization(OneDriveUrlProvider.GetCreateLinkUrl(itemId), mRequestService.GetBearerTokenAuthHeaderValue(), new
                {
                    type = "embed"

                });

                // Get Embed url
                var json = await webRequest.GetResponseTextAsync().ConfigureAwait(false);
                // The response is read as a dynamic object; a reply without link.webUrl fails at
                // runtime here.
                dynamic jsonResponse = JSONSerializer.Instance.DeserializeFromString(json);

                string embedUrl = (string)jsonResponse.link.webUrl; 
                // The link is created with type "embed", so its web url carries "/embed?";
                // swapping that segment for "/download?" gives a direct download url. If the
                // returned url lacks "/embed?", it is returned unchanged.
                string downloadUrl = embedUrl.Replace("/embed?", "/download?");

                return downloadUrl;

            });
        }

        /// <summary>
        ///     Gets an Item ID for the specified item
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Task<string> GetItemIdAsync(WebResourcePath path)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                var responseObject = await this.mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetFullItemUrl(path), 
                        mRequestService.GetBearerTokenAuthHeaderValue()).GetResponseObjectAsync().ConfigureAwait(false);

                // Only the id is taken from the item metadata; a 404 here is not mapped and
                // propagates as an error.
                return (string)((dynamic)responseObject).id;
            });
        }

        /// <summary>
        ///     Gets the info of the item at the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<DriveItemInfo> GetItemInfoAsync(WebResourcePath path)
        {
            var item =  await mRequestService.MakeRequestAsync(async () =>
            {
                return await this.mWebRequestFactory.CreateGetRequestWithAuthorization(OneDriveUrlProvider.GetFullItemUrl(path), 
                          mRequestService.GetBearerTokenAuthHeaderValue()).GetResponseAsync<DriveItemInfo>().ConfigureAwait(false);
            }).ConfigureAwait(false);

            // The parent directory is set from the requested path, not from the server response,
            // matching how ListItemsAsync tags its items.
            item.ParentDirectoryPath = path.Parent.AsWebDirectoryPath();

            return item;
        }

        /// <summary>
        ///     Uploads a large file through an upload session
        /// </summary>
        /// <param name="path"></param>
        /// <param name="compressedStream"></param>
        private async Task UploadLargeFileAsync(WebResourcePath path, MemoryStream compressedStream)
        {
            // The upload session and chunked sending are handled by UploadLargeFileAction, which
            // shares this instance's request factory and request service.
            var createUploadSessionAction = new UploadLargeFileAction(mWebRequestFactory, mRequestService, new UploadLargeFileActionParams(path, compressedStream));
            await createUploadSessionAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        ///     Uploads a file to the OneDrive for Business location that's determined by the containing drive.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="compressedStream"></param>
        private Task UploadSmallFileAsync(WebResourcePath path, MemoryStream compressedStream)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                // Rewound on every attempt: if the request service retries this delegate after a
                // token refresh, the stream would otherwise sit at its end and an empty body would
                // be sent.
                compressedStream.Position = 0;

                var webRequest = mWebRequestFactory.CreatePutRequestWithAuthorization(OneDriveUrlProvider.GetContentUploadUrl(path),
                    mRequestService.GetBearerTokenAuthHeaderValue(), compressedStream);
                // The body is sent as raw bytes, so the file is stored exactly as given,
                // compressed or not.
                webRequest.ContentType = "application/octet-stream";

                await webRequest.SendAsync().ConfigureAwait(false);
            });
        }
    }
}
