/*
 * Uploads the content of a memory stream as a single block blob by sending an authorized PUT
 * request to that blob's URL. ExecuteAsync runs UploadAsync, which passes a request-building
 * delegate to the request service. The delegate rewinds the stream, builds the request with a
 * bearer token, sets the content type and service headers, and then sends it.
 */
using sybelio.api.Rest.Web;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure {
    internal class UploadBlobAction {
        private readonly AzureBlobStoreUrlProvider mUrlProvider;
        private readonly AzureBlobStoreRequestService mRequestService;
        private readonly IWebRequestFactory mWebRequestFactory;

        private readonly UploadBlobActionParams mParams;

        public UploadBlobAction(
            AzureBlobStoreUrlProvider urlProvider,
            AzureBlobStoreRequestService requestService,
            IWebRequestFactory webRequestFactory,
            UploadBlobActionParams prms) {

            mUrlProvider = urlProvider;
            mRequestService = requestService;
            mWebRequestFactory = webRequestFactory;


            mParams = prms;
        }

        public async Task ExecuteAsync() {
            try {
                await UploadAsync().ConfigureAwait(false);

            } catch (Exception) {

                // Rethrows with the original stack trace intact, so callers see the failure
                // exactly as UploadAsync raised it.
                throw;
            }
        }

        #region UploadAsync

        private async Task UploadAsync() {
            await mRequestService.MakeRequestAsync(async () => {

                // Rewinds the stream so all of its content is sent, even if it was written or read
                // beforehand or the delegate runs more than once.
                mParams.ContentStream.Position = 0;

                var req = mWebRequestFactory.CreatePutRequestWithAuthorization(
                        mUrlProvider.GetBlobUrl(mParams.BlobName),
                        mRequestService.GetBearerTokenAuthHeaderValue(),
                        mParams.ContentStream
                    );


                req.ContentType = "application/octet-stream";

                mRequestService.InitializeRequestHeaders(req);

                // the "magic" for choosing single block upload
                req.Headers.Add("x-ms-blob-type", "BlockBlob");


                await req.SendAsync().ConfigureAwait(false);
            }, null).ConfigureAwait(false);
        }

        #endregion

    }
}
