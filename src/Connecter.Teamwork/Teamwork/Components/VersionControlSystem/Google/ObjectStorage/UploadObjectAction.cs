/*
 * Uploads one object to a Google object store as a resumable upload. ExecuteAsync first writes the
 * caller's content stream into an in-memory buffer, compressed when a compression service is
 * present. It then opens an upload session, whose URL comes back in the response's Location
 * header, and sends the buffer to that URL. Small buffers go in one PUT; larger ones go through
 * ChunkedFileUploader. Each network step runs inside mRequestService.MakeRequestAsync, and the
 * buffer's length must be known before the session is opened.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Connecter;
using Connecter.Compression;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
    internal class UploadObjectAction
    {
        #region Fields

        private const int MaxParallelUploadsCount = 1;
        /// <summary>
        /// 4194304 bytes is 4 × 1024 × 1024, so each chunk carries 4 MiB.
        /// </summary>
        private const int ChunkSize = 4194304;

        private readonly IRequestService mRequestService;
        private readonly IWebRequestFactory mWebRequestFactory;
        private readonly ICompressionService mCompressionService;
        private readonly GoogleObjectStoreUrlProvider mUrlProvider;
        /// <summary>
        /// Supplies the source ContentStream and the ObjectName used in the upload query.
        /// </summary>
        private readonly UploadObjectActionParams mParams;

        #endregion Fields

        #region Constructors

        public UploadObjectAction(IWebRequestFactory webRequestFactory,
                                  ICompressionService compressionService,
                                  GoogleObjectStoreUrlProvider urlProvider,
                                  IRequestService requestService,
                                  UploadObjectActionParams prms)
        {
            mWebRequestFactory = webRequestFactory;
            mCompressionService = compressionService;
            mUrlProvider = urlProvider;
            mRequestService = requestService;
            mParams = prms;
        }

        #endregion Constructors

        #region Public methods

        public async Task ExecuteAsync()
        {
            // The whole content is buffered in memory so its final length is known before the
            // session starts. The buffer is disposed once the upload finishes or fails.
            using (var compressedStream = new MemoryStream())
            {
                await CompressContentAsync(compressedStream).ConfigureAwait(false);
                await UploadWithMultipleRequestsAsync(compressedStream).ConfigureAwait(false);
            }
        }

        #endregion Public methods

        #region Private methods

        private async Task CompressContentAsync(MemoryStream compressedStream)
        {
            // With no compression service, the content is copied unchanged, starting from the
            // source stream's current position.
            if (mCompressionService == null)
            {
                await mParams.ContentStream.CopyToAsync(compressedStream).ConfigureAwait(false);
            }
            else
            {
                await mCompressionService.CompressAsync(mParams.ContentStream, compressedStream).ConfigureAwait(false);
            }
                    
            // Rewinds the buffer so that the later upload steps read it from the first byte.
            compressedStream.Position = 0;
        }

        private async Task UploadWithSingleRequestAsync(MemoryStream compressedStream)
        {
            await mRequestService.MakeRequestAsync(
                async () =>
                {
                    var request = mWebRequestFactory.CreatePostRequestWithAuthorization(
                        mUrlProvider.GetUploadObjectUrl(),
                        mRequestService.GetBearerTokenAuthHeaderValue(),
                        compressedStream,
                        Parameter.CreateAndEncodeValue("name", mParams.ObjectName.ToString()),
                        Parameter.Create("uploadType", "media"));

                    request.ContentType = "application/octet-stream";

                    await request.SendAsync()
                                 .ConfigureAwait(false);
                }).ConfigureAwait(false);
        }
        
        private async Task UploadWithMultipleRequestsAsync(MemoryStream compressedStream)
        {
            var uploadUrl = await StartUploadSessionAsync(compressedStream)
                .ConfigureAwait(false);

            await UploadContentWithSessionAsync(uploadUrl, compressedStream)
                .ConfigureAwait(false);
        }

        private async Task<string> StartUploadSessionAsync(MemoryStream compressedStream)
        {
            // Returns the session URL produced inside the request lambda.
            return await mRequestService.MakeRequestAsync(async () =>
            {
                var request = mWebRequestFactory.CreatePostRequestWithAuthorization(
                        mUrlProvider.GetUploadObjectUrl(),
                        mRequestService.GetBearerTokenAuthHeaderValue(),
                        new object(),
                        Parameter.CreateAndEncodeValue("name", mParams.ObjectName.ToString()),
                        Parameter.Create("uploadType", "resumable"));

                // Declares the total size the session will receive. This is the compressed length,
                // so the later PUTs must send exactly this many bytes.
                request.Headers.Add("X-Upload-Content-Length", compressedStream.Length.ToString());
                request.Headers.Add("X-Upload-Content-Type", "application/octet-stream");
                
                string uploadUrl = null;

                using (var response = await request
                    .GetResponseAsync()
                    .ConfigureAwait(false))
                {
                    // Takes the session URL from the Location header. If the header is absent this
                    // is null, and the later PUT gets a null URL.
                    uploadUrl = response.Headers[HttpResponseHeader.Location];
                }

                return uploadUrl;
            }).ConfigureAwait(false);
        }

        private async Task UploadContentWithSessionAsync(string uploadUrl, MemoryStream compressedStream)
        {
            // The size check picks the path: larger buffers are split by ChunkedFileUploader,
            // smaller ones are sent whole.
            if (compressedStream.Length.IsGreaterThan4MB())
            {
                await UploadMultipleChunksAsync(uploadUrl, compressedStream)
                    .ConfigureAwait(false);
            }
            else
            {
                await UploadInSingleChunkAsync(uploadUrl, compressedStream)
                    .ConfigureAwait(false);
            }
        }
        
        private async Task UploadInSingleChunkAsync(string uploadUrl, MemoryStream compressedStream)
        {
            await mRequestService.MakeRequestAsync(async () =>
            {
                // Rewinds inside the lambda so every attempt made through MakeRequestAsync resends
                // from the start, not from wherever a failed attempt stopped.
                compressedStream.Position = 0;

                var request = mWebRequestFactory.CreatePutRequest(uploadUrl, compressedStream);
                request.ContentType = "application/octet-stream";

                await request.SendAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        private async Task UploadMultipleChunksAsync(string uploadUrl, MemoryStream compressedStream)
        {
            // The uploader gets the session URL, the 4 MiB chunk size, the parallel limit of 1 and
            // the same buffer, plus one extra request header.
            var uploader = new ChunkedFileUploader(mRequestService,
                mWebRequestFactory,
                new UploadFileInChunksParams(uploadUrl,
                    ChunkSize,
                    MaxParallelUploadsCount,
                    compressedStream,
                    new WebRequestHeader("X-Guploader-No-308"))
            );

            await uploader.UploadAsync().ConfigureAwait(false);
        }

        #endregion Private methods
    }
}
