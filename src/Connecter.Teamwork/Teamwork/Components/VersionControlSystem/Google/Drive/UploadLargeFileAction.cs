/*
 * Replaces the content of an existing Drive file by a resumable upload done in two steps.
 * ExecuteAsync first sends a PATCH request for the file id that opens an upload session and reads
 * the session URL from the Location header. It then hands that URL and the compressed stream to
 * ChunkedFileUploader, which sends the data. The two steps must run in this order, because the
 * upload needs the session URL.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal class UploadLargeFileAction
    {
        readonly IRequestService mRequestService;
        readonly sybelio.api.Rest.Web.IWebRequestFactory mWebRequestFactory;
        readonly GoogleDriveUrlProvider mUrlProvider;
        readonly UploadLargeFileActionParams mParams;

        public UploadLargeFileAction(sybelio.api.Rest.Web.IWebRequestFactory webRequestFactory
            , GoogleDriveUrlProvider urlProvider
            , IRequestService requestService
            , UploadLargeFileActionParams prms)
        {
            mWebRequestFactory = webRequestFactory;
            mUrlProvider = urlProvider;
            mRequestService = requestService;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            string uploadUrl = await StartUploadSessionAsync().ConfigureAwait(false);
            await UploadAsync(uploadUrl).ConfigureAwait(false);
        }

        async Task<string> StartUploadSessionAsync()
        {
            // The request is run through the request service's MakeRequestAsync rather than being
            // sent directly.
            return await mRequestService.MakeRequestAsync(async () => await MakeUploadSessionCreatedRequest()).ConfigureAwait(false);
        }

        async Task UploadAsync(string uploadUrl)
        {
            // 4194304 bytes is 4 × 1024 × 1024, so chunks are 4 MiB each.
            var uploader = new ChunkedFileUploader(mRequestService, mWebRequestFactory, new UploadFileInChunksParams(uploadUrl, 4194304, mParams.CompressedStream));
            await uploader.UploadAsync().ConfigureAwait(false);
        }

        async Task<string> MakeUploadSessionCreatedRequest()
        {
            // The uploadType=resumable parameter makes the PATCH open a session instead of sending
            // the file content.
            var req = mWebRequestFactory.CreatePatchRequestWithAuthorization(mUrlProvider.GetFileUploadUrl(mParams.FileID), mRequestService.GetBearerTokenAuthHeaderValue(), new JsonRequestBody<string>("application/octet-stream")
                , Parameter.Create("uploadType", "resumable"));
            // supportsAllDrives=true lets the request reach files that sit in shared drives.
            req.Parameters.Add(Parameter.Create("supportsAllDrives", "true"));

            // Declares the total byte count of the whole stream up front, so the session knows how
            // much the chunks will carry.
            req.Headers.Add("X-Upload-Content-Length", mParams.CompressedStream.Length.ToString());
            req.Headers.Add("X-Upload-Content-Type", "application/octet-stream");

            string location = null;

            using (var resp = await req.GetResponseAsync().ConfigureAwait(false))
            {
                // If the response has no Location header, this stays null and that null is what is
                // passed to the uploader.
                location = resp.Headers[HttpResponseHeader.Location];
            }            

            return location;
        }
    }

    /// <summary>
    /// Carries the target file id and the already compressed content; the stream's Length sets the
    /// declared upload size.
    /// </summary>
    internal class UploadLargeFileActionParams
    {
        public string FileID { get; private set; }
        public MemoryStream CompressedStream { get; private set; }

        public UploadLargeFileActionParams(string fileID, MemoryStream compressedStream)
        {
            FileID = fileID;
            CompressedStream = compressedStream;
        }
    }
}
