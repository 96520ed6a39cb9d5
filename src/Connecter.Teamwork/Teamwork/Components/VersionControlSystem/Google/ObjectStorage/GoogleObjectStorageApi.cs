/*
 * Exposes one cloud storage bucket to a hosted teamwork workspace through async operations: list,
 * existence check, upload, copy, download, delete, share and bucket creation. Each single-request
 * method builds an authorized request with the JSON web request factory, using a URL from the
 * provider bound to the bucket. It runs that request inside the shared request service's
 * MakeRequestAsync, optionally with a status-code handler. The bearer header is read inside each
 * request delegate, so every run of the delegate takes the service's token at that moment. Uploads
 * and folder deletion are handed to action objects that receive the same factory, URL provider and
 * request service.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using Connecter;
    using Connecter.Authentication;
    using Connecter.Compression;
    using sybelio.api.Rest;
    using sybelio.api.Rest.Utility;
    using sybelio.api.Rest.Web;
    using sybelio.api.Rest.Web.JSON;

    internal class GoogleObjectStorageApi
    {
        private readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;
        private readonly GoogleObjectStoreUrlProvider mUrlProvider;
        /// <summary>
        /// The factory is always the shared JSON singleton rather than an injected one, so every
        /// request made here and by the actions goes through it.
        /// </summary>
        private readonly IWebRequestFactory mWebRequestFactory = HttpWebRequestFactoryJSON.Instance;
        private readonly IRequestService mRequestService;

        public GoogleObjectStorageApi
        (
            IHostedTeamworkWorkspace hostedTeamworkWorkspace,
            GoogleObjectStorageData objectStorageData,
            Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction
        )
        {
            this.mHostedTeamworkWorkspace = hostedTeamworkWorkspace;
            // Every URL this class builds targets this one bucket, taken from the storage data at
            // construction.
            this.mUrlProvider = GoogleObjectStoreUrlProvider.FoBucket( objectStorageData.BucketName );
            // One request service holds the starting access token and the workspace's refresh
            // callback; all operations and both action types share it.
            this.mRequestService = new RequestService( this.mHostedTeamworkWorkspace, new AccessTokenData( objectStorageData.AccessToken ), refreshCredentialsAction );
        }

        /// <summary>
        /// The path is URL-encoded and sent as the "prefix" query parameter, so the listing covers
        /// objects whose names start with it. No error handler is given, so no status code is
        /// turned into a result here.
        /// </summary>
        public async Task<ListObjectsResult> ListObjectsAsync( string path )
        {
            return await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    return await this.mWebRequestFactory
                        .CreateGetRequestWithAuthorization
                        (
                            this.mUrlProvider.GetListObjectsUrl(),
                            this.mRequestService.GetBearerTokenAuthHeaderValue(),
                            Parameter.CreateAndEncodeValue( "prefix", path )
                        )
                        .GetResponseAsync<ListObjectsResult>()
                        .ConfigureAwait( false );
                }
            )
                .ConfigureAwait( false );
        }

        /// <summary>
        /// Lists by the directory's full path string, so the prefix rule of the string overload
        /// applies unchanged.
        /// </summary>
        public Task<ListObjectsResult> ListObjectsAsync( WebDirectoryPath directoryPath )
        {
            return this.ListObjectsAsync( directoryPath.FullPath );
        }

        /// <summary>
        /// Sends a GET for the object and ignores the body. Reaching the end of the delegate means
        /// the object exists. A not-found status yields false, and any other error status is
        /// rethrown through the handler.
        /// </summary>
        public async Task<bool> FileExistsAsync( WebFilePath objectName )
        {
            return await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    var rq = this.mWebRequestFactory.CreateGetRequestWithAuthorization( this.mUrlProvider.GetObjectUrl( objectName ), this.mRequestService.GetBearerTokenAuthHeaderValue() );
                    await rq.SendAsync().ConfigureAwait( false );
                    return true;
                },
                httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult( false ) : HandleErrorResult.Throw<bool>()
            ).ConfigureAwait( false );
        }

        /// <summary>
        /// Passes a null compression service, so the upload action receives no compressor for this
        /// overload.
        /// </summary>
        public async Task UploadFileAsync
        (
            WebFilePath objectName,
            Stream contentStream
        )
        {
            var uploadObjectAction = new UploadObjectAction( this.mWebRequestFactory, null, this.mUrlProvider, this.mRequestService, new UploadObjectActionParams( contentStream, objectName ) );
            await uploadObjectAction.ExecuteAsync().ConfigureAwait( false );
        }

        /// <summary>
        /// Same as the plain upload except that the given compression service is handed to the
        /// upload action.
        /// </summary>
        public async Task UploadFileAsync
        (
            WebFilePath objectName,
            Stream contentStream,
            ICompressionService compressionService
        )
        {
            var uploadObjectAction = new UploadObjectAction( this.mWebRequestFactory, compressionService, this.mUrlProvider, this.mRequestService, new UploadObjectActionParams( contentStream, objectName ) );
            await uploadObjectAction.ExecuteAsync().ConfigureAwait( false );
        }

        /// <summary>
        /// A POST with no body to a URL built from both paths asks the service to copy server-side,
        /// so no object data passes through this process. No error handler is given, so a missing
        /// source is not mapped to a result.
        /// </summary>
        public async Task CopyFileAsync
        (
            WebFilePath srcStoragePath,
            WebFilePath destStoragePath
        )
        {
            await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    var rq = this.mWebRequestFactory.CreatePostRequestWithAuthorization( this.mUrlProvider.GetCopyObjectUrl( srcStoragePath, destStoragePath ), this.mRequestService.GetBearerTokenAuthHeaderValue() );
                    await rq.SendAsync().ConfigureAwait( false );
                }
            )
                .ConfigureAwait( false );
        }

        /// <summary>
        /// The "alt=media" parameter asks for the object's content rather than its metadata. The
        /// response stream is read whole through GetDataAsync(false). A not-found status becomes
        /// ContentNotFound instead of an exception.
        /// </summary>
        public async Task<DownloadFileContentResult> DownloadFileAsync( WebFilePath objectName )
        {
            return await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    IWebRequest rq = this.mWebRequestFactory.CreateGetRequestWithAuthorization( this.mUrlProvider.GetObjectUrl( objectName ), this.mRequestService.GetBearerTokenAuthHeaderValue(), new Parameter( "alt", "media" ) );
                    var data = await rq.SendAsync( async rspStream => await rspStream.GetDataAsync( false ).ConfigureAwait( false ) ).ConfigureAwait( false );
                    return DownloadFileContentResult.Successful( data );
                },
                httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult( DownloadFileContentResult.ContentNotFound ) : HandleErrorResult.Throw<DownloadFileContentResult>()
            )
                .ConfigureAwait( false );
        }

        /// <summary>
        /// Like the plain download, but the response stream is passed to the compression service's
        /// DecompressAsync. Stored bytes therefore need to be in a form that service can
        /// decompress, such as content written by the compressed upload overload.
        /// </summary>
        public async Task<DownloadFileContentResult> DownloadFileAsync( WebFilePath objectName, ICompressionService compressionService )
        {
            return await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    IWebRequest rq = this.mWebRequestFactory.CreateGetRequestWithAuthorization( this.mUrlProvider.GetObjectUrl( objectName ), this.mRequestService.GetBearerTokenAuthHeaderValue(), new Parameter( "alt", "media" ) );
                    var data = await
                    rq
                        .SendAsync
                        (
                            async rspStream => await compressionService
                                .DecompressAsync( rspStream )
                                .ConfigureAwait( false )
                        )
                        .ConfigureAwait( false );
                    return DownloadFileContentResult.Successful( data );
                },
                httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.WithResult( DownloadFileContentResult.ContentNotFound ) : HandleErrorResult.Throw<DownloadFileContentResult>()
            )
                .ConfigureAwait( false );
        }

        /// <summary>
        /// Not-found is treated as success, so deleting an object that is already gone completes
        /// quietly; other error statuses are rethrown.
        /// </summary>
        public async Task DeleteFileAsync( WebFilePath objectName )
        {
            await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    var rq = this.mWebRequestFactory.CreateDeleteRequestWithAuthorization( this.mUrlProvider.GetObjectUrl( objectName ), this.mRequestService.GetBearerTokenAuthHeaderValue() );
                    await rq.SendAsync().ConfigureAwait( false );
                },
                httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw()
            ).ConfigureAwait( false );
        }

        /// <summary>
        /// The delete-folder action gets this instance as well as the shared services, so it can
        /// call back into this class's operations.
        /// </summary>
        public async Task DeleteFolderAsync( WebDirectoryPath folderPath )
        {
            var action = new DeleteFolderAction( this, this.mUrlProvider, this.mRequestService, this.mWebRequestFactory, new DeleteFolderActionParams( folderPath ) );
            await action.ExecuteAsync().ConfigureAwait( false );
        }

        /// <summary>
        /// Posts an ACL entry giving the READER role to "allUsers", making the object publicly
        /// readable. It then returns the object URL with "?alt=media", the same content form the
        /// download methods request.
        /// </summary>
        public async Task<string> ShareFileAsync( WebFilePath objectName )
        {
            return await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    var rq = this.mWebRequestFactory.CreatePostRequestWithAuthorization(
                        this.mUrlProvider.GetObjectAclUrl( objectName ),
                        this.mRequestService.GetBearerTokenAuthHeaderValue(),
                        new { entity = "allUsers", role = "READER" } );

                    await rq.SendAsync().ConfigureAwait( false );

                    return $"{this.mUrlProvider.GetObjectUrl( objectName )}?alt=media";
                }
            ).ConfigureAwait( false );
        }

        /// <summary>
        /// Posts the provider's bucket name as the body to the create-bucket URL, with no error
        /// handler, so a failed creation is not mapped to a result here.
        /// </summary>
        private async Task CreateBucketAsync()
        {
            await this.mRequestService.MakeRequestAsync
            (
                async () =>
                {
                    var rq = this.mWebRequestFactory
                        .CreatePostRequestWithAuthorization( this.mUrlProvider.GetCreateBucketUrl(), this.mRequestService.GetBearerTokenAuthHeaderValue(), new { name = this.mUrlProvider.BucketName } );

                    await rq.SendAsync().ConfigureAwait( false );
                }
            ).ConfigureAwait( false );
        }
    }
}
