/*
 * Fetches the list of materials stored in one file by sending a GetMaterialsMetadata message over
 * the integration channel and mapping the reply to MaxMaterialDetails. ExecuteAsync first checks
 * local preconditions. GetDetailsListFromMaterialAsync then sends the message through
 * SendMessageAsync and turns the send status into one of the result kinds. All inputs are taken
 * from the params object at construction, so each instance serves one request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class GetMaterialsDetailsListAction
    {
        public GetMaterialsDetailsListAction(
            IFileSystem fileSystem,
            IFileContentService fileContentService,
            IMaxIntegrationMessageSender maxIntegrationMessageSender,
            GetMaterialsDataListActionParams prms)
        {
            mFileSystem = fileSystem;
            mFileContentService = fileContentService;
            mMaxIntegrationMessageSender = maxIntegrationMessageSender;
            mFilePath = prms.FilePath;
            mServiceMode = prms.ServiceMode;
            mCancellation = prms.Cancellation;
        }

        public async Task<GetMaterialsDetailsListResult> ExecuteAsync()
        {
            // A missing file and content that is not on disk are reported as separate results, so
            // the caller can tell them apart; in neither case is a message sent.
            if (!await mFileSystem.FileExistsAsync(mFilePath).ConfigureAwait(false))
                return GetMaterialsDetailsListResult.Failed("Cannot get materials from missing file");

            if (!await mFileContentService.IsContentAvailableOnDiskAsync(mFilePath, mCancellation).ConfigureAwait(false))
                return GetMaterialsDetailsListResult.FileContentNotAvailableOnDisk;

            return await GetDetailsListFromMaterialAsync().ConfigureAwait(false);
        }

        private async Task<GetMaterialsDetailsListResult> GetDetailsListFromMaterialAsync()
        {
            var response = await SendMessageAsync().ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // Each returned material keeps its index and name and is tagged with the requested
                // file path; for example, index 2 named Brick becomes details for that file with
                // index 2 and name Brick.
                var materialsDetails = response.Response.Materials.Select(m => new MaxMaterialDetails(mFilePath, m.Index, m.Name)).ToArray();
                return GetMaterialsDetailsListResult.Successful(materialsDetails);
            }
            else if (response.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                return GetMaterialsDetailsListResult.ServiceNotAvailable;
            }
            else
            {
                // Any other unsuccessful status is reported with the error message taken from the
                // reply's error response.
                return GetMaterialsDetailsListResult.Failed(response.ErrorResponse.ErrorMessage);
            }
        }

        private async Task<SendIntegrationMessageResult<GetMaterialsMetadataResponse>> SendMessageAsync()
        {
            var message = MaterialsMessagesFactory.CreateGetMaterialsDataMessage(mFilePath);
            return await mMaxIntegrationMessageSender.SendMessageAsync<GetMaterialsMetadataResponse>(message, mServiceMode, mCancellation).ConfigureAwait(false);
        }

        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;
        private readonly IMaxIntegrationMessageSender mMaxIntegrationMessageSender;
        private readonly FilePath mFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly CancellationToken mCancellation;
    }
}
