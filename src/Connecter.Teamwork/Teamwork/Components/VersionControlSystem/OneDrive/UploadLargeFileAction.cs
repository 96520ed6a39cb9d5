/*
 * Uploads an in-memory compressed stream to a OneDrive path in two steps. First, a POST sent
 * through the request service opens an upload session, and the upload URL is read from its dynamic
 * response. Then a ChunkedFileUploader sends the stream to that URL in pieces of ChunkSize bytes.
 * ExecuteAsync runs the steps in that order because the upload needs the URL that the session
 * returns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    internal class UploadLargeFileAction
    {
        private const int ChunkSize = 16000000; 

        private readonly IRequestService mRequestService;
        private readonly IWebRequestFactory mWebRequestFactory;
        private readonly UploadLargeFileActionParams mParams;

        public UploadLargeFileAction(IWebRequestFactory webRequestFactory, IRequestService requestService, UploadLargeFileActionParams prms)
        {
            this.mWebRequestFactory = webRequestFactory;
            this.mRequestService = requestService;
            this.mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            string uploadUrl = await StartUploadSessionAsync().ConfigureAwait(false);
            await UploadAsync(uploadUrl).ConfigureAwait(false);
        }

        private async Task<string> StartUploadSessionAsync()
        {
            // The request and its bearer token header are built inside the lambda, so both are
            // created fresh each time MakeRequestAsync invokes it.
            dynamic response = await mRequestService.MakeRequestAsync(
                async () => await mWebRequestFactory.CreatePostRequestWithAuthorization(OneDriveUrlProvider.GetStartUploadSessionLUrl(mParams.Path), mRequestService.GetBearerTokenAuthHeaderValue())
                    .GetResponseObjectAsync().ConfigureAwait(false)
            ).ConfigureAwait(false);

            return response.uploadUrl;
        }

        private async Task UploadAsync(string uploadUrl)
        {
            // The same request service and factory used to open the session also carry the chunk
            // uploads.
            var uploader = new ChunkedFileUploader(mRequestService, mWebRequestFactory, new UploadFileInChunksParams(uploadUrl, ChunkSize, mParams.CompressedStream));
            await uploader.UploadAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Bundles the destination path and the already compressed stream for a single upload.
    /// </summary>
    internal class UploadLargeFileActionParams
    {
        public WebResourcePath Path { get; private set; }

        public MemoryStream CompressedStream { get; private set; }

        public UploadLargeFileActionParams(WebResourcePath path,
                                            MemoryStream compressedStream)
        {
            Path = path;
            CompressedStream = compressedStream;
        }
    }

  
}
