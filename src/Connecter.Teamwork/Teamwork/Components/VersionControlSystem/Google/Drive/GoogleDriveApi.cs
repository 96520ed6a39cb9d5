/*
 * Maps slash-style resource paths onto Google Drive items under one configured root folder, and
 * lists, looks up, creates, uploads, downloads, copies, deletes and shares them through the Drive
 * REST endpoints. A path is resolved one folder name at a time, starting from mRootFolderID; each
 * level is a search for a child folder with that name. Many public methods first resolve a path
 * with GetItemByPathAsync and then send a request by item ID. Each request this class builds is
 * made inside a delegate passed to mRequestService.MakeRequestAsync, and some calls add a status
 * handler that turns a not-found response into a result value. Creating and uploading go through
 * GetOrCreeateItemAsync, which with GetItemFolderIDAsync first creates any missing parent folders.
 */
using Connecter.Authentication;
using Connecter.Compression;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.JSON;
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    /// <summary>
    /// Holds only readonly fields set at construction and caches nothing. Every call resolves its
    /// path again, so a lookup of an item at depth d costs one search per folder segment plus one
    /// listing.
    /// </summary>
    internal class GoogleDriveApi
    {
        private readonly GoogleDriveUrlProvider mUrlProvider;
        private readonly IRequestService mRequestService;
        /// <summary>
        /// Starting parent for every path walk, and the parent assigned to any created item whose
        /// path has no Parent.
        /// </summary>
        private readonly string mRootFolderID;

        /// <summary>
        /// One factory instance builds every request made directly in this class; it is also handed
        /// to UploadLargeFileAction.
        /// </summary>
        private readonly IWebRequestFactory mWebRequestFactory = HttpWebRequestFactoryJSON.Instance;

        public GoogleDriveApi(IHostedTeamworkWorkspace hostedTeamworkWorkspace,
                              GoogleDriveStorgeData googleDriveStorgeData,
                              Func<IHostedTeamworkWorkspace,
                                   Task<RefreshDataStorageTokenResult>> refreshCredentialsAction)
        {
            mRootFolderID = googleDriveStorgeData.FolderID;
            mUrlProvider = new GoogleDriveUrlProvider();
            // The stored access token seeds the request service, and the refresh callback, which
            // takes the workspace, is passed along with that same workspace.
            mRequestService = new RequestService(hostedTeamworkWorkspace,
                                                 new AccessTokenData(googleDriveStorgeData.AccessToken),
                                                 refreshCredentialsAction);
        }

        public async Task<ListDriveItemsResult> ListItemsInRootFolderAsync(ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            GoogleDriveSearchQuery query = new GoogleDriveSearchQuery();
            // No item type is set here, so a top-level lookup by path finds both files and folders
            // directly under the root folder.
            query.FolderID = mRootFolderID;

            return await ListItemsAsync(query, options).ConfigureAwait(false);
        }

        public async Task<ListDriveItemsResult> ListItemsAsync(GoogleDriveSearchQuery query, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            // The auth header is read inside the delegate rather than captured beforehand, so
            // every run of the delegate uses the token the request service currently holds.
            var result = await mRequestService.MakeRequestAsync(async () =>
            {
                // The query text goes in the q parameter and is encoded because it is free text
                // placed into the URL.
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetFilesUrl(),
                                                                                   mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                   Parameter.CreateAndEncodeValue("q", query.ToString()));

                // With corpora=user, includeItemsFromAllDrives and supportsAllDrives set, the
                // search can return items on shared drives the user can reach, not only items in
                // their own drive.
                AddSharedDrivesListParams(request);

                // Limits the response to a fixed set of fields on each entry of the files array.
                request.Parameters.Add(CreateFileFieldsParamValue());

                var listResult = await request.GetResponseAsync<ListDriveItemsResult>().ConfigureAwait(false);

                // Trashed items are dropped unless the options ask for them. Every path-based
                // lookup uses this method, so by default a trashed item counts as absent, and
                // GetOrCreeateItemAsync would then create a new one.
                if (options.IncludeTrashedItems())
                {
                    return listResult;
                }

                return listResult.WithoutTrachedItems();
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Walks folderPath from the root. If AncestorsAndSelf yields "a" and then "a/b", it finds
        /// folder "a" in the root (say ID F1), then folder "b" inside F1 (F2), then lists every
        /// file and folder in F2.
        /// </summary>
        public async Task<ListDriveItemsResult> ListItemsAsync(WebResourcePath folderPath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            string folderID = mRootFolderID;

            foreach (WebResourcePath ancestorPath in folderPath.AncestorsAndSelf())
            {
                // Only folders are searched at each step, so a file with the same name as a path
                // segment cannot be taken as the next folder.
                GoogleDriveSearchQuery folderNameQuery = new GoogleDriveSearchQuery(GoogleDriveSearchQueryItemType.Folders);
                folderNameQuery.FolderID = folderID;
                folderNameQuery.FileName = ancestorPath.Name;

                var folderFilesResult = await ListItemsAsync(folderNameQuery, options).ConfigureAwait(false);

                // Names are checked again on the returned items. When several folders share a
                // name, the first one the service returns is used.
                DriveItem childFolder = folderFilesResult.Files.FirstOrDefault(f => f.HasName(ancestorPath.Name));

                if (childFolder == null)
                {
                    // A missing segment gives an empty listing rather than an error, so callers
                    // see the item as not found.
                    return ListDriveItemsResult.Empty();
                }

                folderID = childFolder.ID;
            }

            GoogleDriveSearchQuery listFolderContentQuery = new GoogleDriveSearchQuery();
            listFolderContentQuery.FolderID = folderID;

            return await ListItemsAsync(listFolderContentQuery, options).ConfigureAwait(false);
        }

        public async Task<GetDriveItemResult> GetItemByPathAsync(WebResourcePath itemPath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            ListDriveItemsResult folderFilesResult = null;

            // An item without a parent sits directly in the root folder, so the root is listed
            // instead of walking a path.
            if (itemPath.Parent == null)
            {
                folderFilesResult = await ListItemsInRootFolderAsync(options).ConfigureAwait(false);
            }
            else
            {
                folderFilesResult = await ListItemsAsync(itemPath.Parent, options).ConfigureAwait(false);
            }

            // Matches among both files and folders, and the first item with the name wins, so a
            // folder can be returned for a path the caller meant as a file.
            DriveItem driveItem = folderFilesResult.Files.FirstOrDefault(f => f.HasName(itemPath.Name));

            return driveItem == null ? GetDriveItemResult.NotFound : GetDriveItemResult.Successful(driveItem);
        }

        /// <summary>
        /// Fetches metadata for one item by ID. The optional fields narrow the response, as
        /// ShareFileByIDAsync does to read only webContentLink.
        /// </summary>
        public async Task<GetDriveItemResult> GetItemByIDAsync(string itemID, params string[] fields)
        {
            var result = await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetFileUrl(itemID),
                                                                                   mRequestService.GetBearerTokenAuthHeaderValue());

                AddSharedDrivesParam(request);

                // No fields parameter is sent when no fields are given, so the service returns its
                // default field set.
                if (fields.Any())
                {
                    request.Parameters.Add(Parameter.Create("fields", GetFieldsParamValue(fields)));
                }

                DriveItem driveItem = await request.GetResponseAsync<DriveItem>().ConfigureAwait(false);

                return driveItem == null ? GetDriveItemResult.NotFound : GetDriveItemResult.Successful(driveItem);
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Prefixes each name with "files/" so the fields apply to entries of a list response. For
        /// example, ("id", "name") becomes "files/id, files/name".
        /// </summary>
        private string GetFileFieldsParamValue(params string[] fields)
        {
            return GetFieldsParamValue(fields.Select(f => string.Format("files/{0}", f)).ToArray());
        }

        /// <summary>
        /// Joins the names with ", ". For ("id", "name") the builder holds "id, name, ", and
        /// dropping the last two characters leaves "id, name".
        /// </summary>
        private string GetFieldsParamValue(params string[] fields)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var field in fields)
            {
                sb.AppendFormat("{0}, ", field);
            }

            sb.RemoveLastChars(2);

            return sb.ToString();
        }

        /// <summary>
        /// These are the fields later read from each listed DriveItem, including the trashed flags
        /// that WithoutTrachedItems relies on.
        /// </summary>
        private Parameter CreateFileFieldsParamValue()
        {
            return Parameter.CreateAndEncodeValue("fields", GetFileFieldsParamValue("driveId",
                                                                                    "teamDriveId",
                                                                                    "id",
                                                                                    "kind",
                                                                                    "name",
                                                                                    "webViewLink",
                                                                                    "mimeType",
                                                                                    "webContentLink",
                                                                                    "trashed",
                                                                                    "explicitlyTrashed",
                                                                                    "createdTime",
                                                                                    "size"));
        }

        /// <summary>
        /// Used for list requests, which need the corpus and all-drives flags as well as
        /// supportsAllDrives.
        /// </summary>
        private void AddSharedDrivesListParams(IWebRequest request)
        {
            AddSharedDrivesParam(request);
            request.Parameters.Add(Parameter.Create("corpora", "user"));
            request.Parameters.Add(Parameter.Create("includeItemsFromAllDrives", "true"));
        }

        /// <summary>
        /// Added to every single-item request so that items on shared drives can be addressed by
        /// ID.
        /// </summary>
        private void AddSharedDrivesParam(IWebRequest request)
        {
            request.Parameters.Add(Parameter.Create("supportsAllDrives", "true"));
        }

        /// <summary>
        /// Goes through get-or-create, so an existing item at the path, whether file or folder, is
        /// left as it is, and nothing is returned to the caller.
        /// </summary>
        public async Task CreateFolderAsync(WebResourcePath folderPath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            await GetOrCreeateItemAsync(folderPath, "application/vnd.google-apps.folder", options).ConfigureAwait(false);
        }

        public async Task CreateFileAsync(WebResourcePath filePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            await GetOrCreeateItemAsync(filePath, "application/octet-stream", options).ConfigureAwait(false);
        }

        /// <summary>
        /// Needs two steps: a name lookup by path, then a GET by the found ID.
        /// </summary>
        public async Task<bool> FileExistsAsync(WebResourcePath filePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            var getItemResult = await GetItemByPathAsync(filePath, options).ConfigureAwait(false);

            if (getItemResult.Status == GetDriveItemStatus.NotFound)
            {
                return false;
            }

            var result = await mRequestService.MakeRequestAsync(async () =>
                {
                    // The item may be gone by the time of the second request. The handler below
                    // turns a 404 into false and has any other failing status thrown.
                    var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetFileUrl(getItemResult.Item.ID),
                                                                                       mRequestService.GetBearerTokenAuthHeaderValue());

                    AddSharedDrivesParam(request);

                    await request.SendAsync().ConfigureAwait(false);

                    return true;
                }, (httpStatusCode) =>
                {
                    return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(false) : HandleErrorResult.Throw<bool>();
                }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// alt=media asks for the file's bytes rather than its metadata. Both a missing path and a
        /// 404 on the download give ContentNotFound, not an exception.
        /// </summary>
        public async Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath filePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            var getItemResult = await GetItemByPathAsync(filePath, options).ConfigureAwait(false);

            if (getItemResult.Status == GetDriveItemStatus.NotFound)
            {
                return DownloadFileContentResult.ContentNotFound;
            }

            var result = await mRequestService.MakeRequestAsync(async () =>
                {
                    var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetFileUrl(getItemResult.Item.ID),
                                                                                       mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                       new Parameter("alt", "media"));

                    AddSharedDrivesParam(request);

                    byte[] rspData = await request.SendAsync(rspStream => rspStream.GetDataAsync()).ConfigureAwait(false);

                    return DownloadFileContentResult.Successful(rspData);
                }, (httpStatusCode) =>
                {
                    return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult.Throw<DownloadFileContentResult>();
                }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Same flow as the plain download, except the response stream is handed to the compression
        /// service and its decompressed output becomes the content.
        /// </summary>
        public async Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath filePath, ICompressionService compressionService, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            var getItemResult = await GetItemByPathAsync(filePath, options).ConfigureAwait(false);

            if (getItemResult.Status == GetDriveItemStatus.NotFound)
            {
                return DownloadFileContentResult.ContentNotFound;
            }

            var result = await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetFileUrl(getItemResult.Item.ID),
                                                                                   mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                   new Parameter("alt", "media"));

                AddSharedDrivesParam(request);

                byte[] rspData = await request.SendAsync(async rspStream => await compressionService.DecompressAsync(rspStream).ConfigureAwait(false)).ConfigureAwait(false);

                return DownloadFileContentResult.Successful(rspData);
            }, (httpStatusCode) =>
            {
                return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(DownloadFileContentResult.ContentNotFound) : HandleErrorResult.Throw<DownloadFileContentResult>();
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Looks up the source by path and throws if it is missing. Missing destination folders are
        /// created before the copy request is sent.
        /// </summary>
        public async Task CopyFileAsync(WebResourcePath srcFilePath, WebResourcePath destFilePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            GetDriveItemResult getItemResult = await GetItemByPathAsync(srcFilePath, options).ConfigureAwait(false);

            if (getItemResult.Status == GetDriveItemStatus.NotFound)
            {
                throw new FileNotFoundException("Source file not found");
            }

            DriveItem sourceItem = getItemResult.Item;

            // A destination without a parent resolves to the root folder ID. Otherwise the parent
            // chain is fetched or created.
            string parentID = await GetItemFolderIDAsync(destFilePath, options).ConfigureAwait(false);

            await mRequestService.MakeRequestAsync(async () =>
            {
                // The copy gets the destination's last name segment and exactly one parent folder.
                var request = mWebRequestFactory.CreatePostRequestWithAuthorization(mUrlProvider.GetCopyFileUrl(sourceItem.ID),
                                                                                    mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                    new
                                                                                    {
                                                                                        name = destFilePath.Name,
                                                                                        parents = new string[] { parentID }
                                                                                    });

                AddSharedDrivesParam(request);

                await request.SendAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Buffers the whole content in memory so its length can choose the upload route. An
        /// existing file at the path is reused, so its content is replaced in place.
        /// </summary>
        public async Task UploadFileAsync(WebResourcePath filePath, Stream contentStream, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            using (MemoryStream compressedStream = await contentStream.ToMemoryStreamAsync().ConfigureAwait(false))
            {
                DriveItem fileItem = await GetOrCreeateItemAsync(filePath, "application/octet-stream", options).ConfigureAwait(false);

                // At the size limit or below, a single PATCH request sends the content. Above it,
                // the upload is handed to UploadLargeFileAction.
                if (compressedStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(fileItem.ID, compressedStream).ConfigureAwait(false);
                }
                else
                {
                    await UploadSmallFileAsync(fileItem.ID, compressedStream).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Compresses into memory first, so the size check below measures the compressed length,
        /// not the original.
        /// </summary>
        public async Task UploadFileAsync(WebResourcePath filePath, Stream contentStream, ICompressionService compressionService, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            using (MemoryStream compressedStream = new MemoryStream())
            {
                await compressionService.CompressAsync(contentStream, compressedStream).ConfigureAwait(false);

                // Compression leaves the position at the end, so it is rewound before the buffer
                // is handed on.
                compressedStream.Position = 0;

                DriveItem fileItem = await GetOrCreeateItemAsync(filePath, "application/octet-stream", options).ConfigureAwait(false);

                if (compressedStream.Length.IsGreaterThan4MB())
                {
                    await UploadLargeFileAsync(fileItem.ID, compressedStream).ConfigureAwait(false);
                }
                else
                {
                    await UploadSmallFileAsync(fileItem.ID, compressedStream).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// A path that does not resolve is a silent no-op, and a 404 from the delete itself is
        /// ignored, so deleting twice does not throw.
        /// </summary>
        public async Task DeleteItemAsync(WebResourcePath path, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            GetDriveItemResult getItemResult = await GetItemByPathAsync(path, options).ConfigureAwait(false);

            if (getItemResult.IsSuccessful)
            {
                await mRequestService.MakeRequestAsync(async () =>
                {
                    var request = mWebRequestFactory.CreateDeleteRequestWithAuthorization(mUrlProvider.GetFileUrl(getItemResult.Item.ID),
                                                                                          mRequestService.GetBearerTokenAuthHeaderValue());

                    AddSharedDrivesParam(request);

                    await request.SendAsync().ConfigureAwait(false);
                }, (httpStatusCode) =>
                {
                    return httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw();
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delegates to the same path-based delete as folders, so whatever item is found at the
        /// path is removed.
        /// </summary>
        public async Task DeleteFileAsync(WebResourcePath filePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            await DeleteFolderAsync(filePath, options).ConfigureAwait(false);
        }

        public async Task DeleteFolderAsync(WebResourcePath folderPath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            await DeleteItemAsync(folderPath, options).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the path and throws if it is missing, then shares by ID.
        /// </summary>
        public async Task<string> ShareFileAsync(WebResourcePath filePath, ListDriveItemsOptions options = ListDriveItemsOptions.None)
        {
            var getItemResult = await GetItemByPathAsync(filePath, options).ConfigureAwait(false);

            if (getItemResult.Status == GetDriveItemStatus.NotFound)
            {
                throw new FileNotFoundException("Sharing file failed");
            }

            return await ShareFileByIDAsync(getItemResult.Item.ID).ConfigureAwait(false);
        }

        /// <summary>
        /// Grants read access to anyone, then reads the item's webContentLink and returns it.
        /// </summary>
        public async Task<string> ShareFileByIDAsync(string itemID)
        {
            var result = await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreatePostRequestWithAuthorization(mUrlProvider.GetFilePermissionsUrl(itemID),
                                                                                    mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                    new
                                                                                    {
                                                                                        role = "reader",
                                                                                        type = "anyone"
                                                                                    });

                AddSharedDrivesParam(request);

                await request.SendAsync().ConfigureAwait(false);

                // Nested request made from inside the outer delegate. It only fetches the link
                // after the permission was created, so a running of the outer delegate repeats
                // both steps.
                var getItemResult = await GetItemByIDAsync(itemID, "webContentLink").ConfigureAwait(false);

                if (getItemResult.IsSuccessful)
                {
                    return getItemResult.Item.WebContentLink;
                }

                throw new FileNotFoundException("Sharing file failed");
            }, (httpStatusCode) =>
            {
                // A 404 from either step yields an empty string rather than an exception.
                return httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult(string.Empty) : HandleErrorResult.Throw<string>();
            }).ConfigureAwait(false);

            return result;
        }

        private async Task UploadLargeFileAsync(string fileID, MemoryStream compressedStream)
        {
            // The chunked upload is done by UploadLargeFileAction, which receives the same
            // factory, URL provider and request service.
            var uploadLargeFileAction = new UploadLargeFileAction(mWebRequestFactory, mUrlProvider, mRequestService, new UploadLargeFileActionParams(fileID, compressedStream));

            await uploadLargeFileAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the MakeRequestAsync task directly instead of awaiting it.
        /// </summary>
        private Task UploadSmallFileAsync(string fileID, MemoryStream compressedStream)
        {
            return mRequestService.MakeRequestAsync(async () =>
            {
                // Rewinds inside the delegate so that every run of it sends the buffer from its
                // first byte.
                compressedStream.Position = 0;

                // A PATCH to the upload URL with uploadType=media replaces the content of the
                // existing file ID; the metadata is not touched.
                var request = mWebRequestFactory.CreatePatchRequestWithAuthorization(mUrlProvider.GetFileUploadUrl(fileID),
                                                                                     mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                     compressedStream,
                                                                                     Parameter.Create("uploadType", "media"));

                request.ContentType = "application/octet-stream";

                AddSharedDrivesParam(request);

                await request.SendAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// An item found at the path is returned whatever its MIME type, so asking for a folder
        /// where a file exists returns the file.
        /// </summary>
        private async Task<DriveItem> GetOrCreeateItemAsync(WebResourcePath itemPath, string mimeType, ListDriveItemsOptions options)
        {
            GetDriveItemResult getItemResult = await GetItemByPathAsync(itemPath, options).ConfigureAwait(false);

            if (getItemResult.IsSuccessful)
            {
                return getItemResult.Item;
            }

            // Works together with GetItemFolderIDAsync recursively. Creating "a/b/c" first gets or
            // creates "a/b", which first gets or creates "a", which has no parent and is placed in
            // the root.
            string parentID = await GetItemFolderIDAsync(itemPath, options).ConfigureAwait(false);

            var createdItem = await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreatePostRequestWithAuthorization(mUrlProvider.GetFilesUrl(),
                                                                                    mRequestService.GetBearerTokenAuthHeaderValue(),
                                                                                    new
                                                                                    {
                                                                                        mimeType = mimeType,
                                                                                        name = itemPath.Name,
                                                                                        parents = new string[] { parentID }
                                                                                    });

                AddSharedDrivesParam(request);

                // The created item's metadata is parsed from the POST response, and its ID is what
                // upload and copy use next.
                return await request.GetResponseAsync<DriveItem>().ConfigureAwait(false);
            }).ConfigureAwait(false);

            return createdItem;
        }

        /// <summary>
        /// Returns the ID of the folder an item belongs in, creating the parent folders if needed.
        /// A path without a parent gives the root folder ID.
        /// </summary>
        private async Task<string> GetItemFolderIDAsync(WebResourcePath itemPath, ListDriveItemsOptions options)
        {
            string parentID = mRootFolderID;

            if (itemPath.Parent != null)
            {
                DriveItem parentItem = await GetOrCreeateItemAsync(itemPath.Parent, "application/vnd.google-apps.folder", options).ConfigureAwait(false);

                parentID = parentItem.ID;
            }

            return parentID;
        }
    }
}
