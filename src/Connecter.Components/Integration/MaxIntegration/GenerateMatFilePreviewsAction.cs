/*
 * Asks an external integration service, through a message sender, to render preview images for a
 * material file, and reports the outcome as a GeneratePreviewsResult. ExecuteAsync runs on the
 * thread pool and first checks that the file exists and that its content is on local disk. Only
 * then does GeneratePreviewsAsync make sure the previews directory exists, build a message
 * carrying both paths, send it, and map the reply to one of three results: success with the
 * preview paths, service unavailable, or failure. All settings are captured once from a params
 * object in the constructor. The same cancellation token is passed to Task.Run, the disk check and
 * the send.
 */
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class GenerateMatFilePreviewsAction
    {
        public GenerateMatFilePreviewsAction(
            IFileSystem fileSystem,
            IFileContentService fileContentService,
            IMaxIntegrationMessageSender messageSender,
            GenerateMatFilePreviewsActionParams prms
        )
        {
            mFileSystem = fileSystem;
            mMessageSender = messageSender;
            mFileContentService = fileContentService;
            mFilePath = prms.FilePath;
            mCancellation = prms.Cancellation;
            mServiceMode = prms.ServiceMode;
            mPreviewsDirectoryPath = prms.PreviewsDirectoryPath;
        }

        public Task<GeneratePreviewsResult> ExecuteAsync()
        {
            // Passing the token to Task.Run means that if it is already cancelled before the
            // delegate starts, the task ends cancelled without running it.
            return Task.Run(async delegate
            {
                GeneratePreviewsResult result = null;

                // A missing file fails at once with a message. An existing file whose content is
                // not on local disk gets the separate FileContentNotAvailableOnDisk result, so
                // callers can tell the two cases apart.
                if (mFileSystem.FileExists(mFilePath))
                {
                    if (await mFileContentService.IsContentAvailableOnDiskAsync(mFilePath, mCancellation).ConfigureAwait(false))
                    {
                        result = await GeneratePreviewsAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        result = GeneratePreviewsResult.FileContentNotAvailableOnDisk;
                    }
                }
                else
                {
                    // Fail immediately. The file should exist.
                    return GeneratePreviewsResult.Failed("Cannot generate previews for missing file");
                }

                return result;
            }, mCancellation);
        }

        private async Task<GeneratePreviewsResult> GeneratePreviewsAsync()
        {
            GeneratePreviewsResult result = null;

            // The directory is created before sending, because the message tells the service to
            // write previews into it.
            mFileSystem.CreateDirectoryIfNotExists(mPreviewsDirectoryPath);

            IntegrationMessage message = CreateMessage();
            SendIntegrationMessageResult<GenerateMaterialPreviewResponse> response = await SendMessageAsync(message).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // Just in case
                mCancellation.ThrowIfCancellationRequested();

                // A cancel that arrives after a successful reply throws above instead of producing
                // a result. Only each returned preview's file path is kept.
                FilePath[] previewFilePaths = response.Response.Previews.Select(p => p.FilePath).ToArray();
                result = GeneratePreviewsResult.Successful(previewFilePaths);
            }
            else if (response.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                result = GeneratePreviewsResult.ServiceNotAvailable;
            }
            else
            {
                // Any status other than success or ServiceUnavailable is treated as failure, with
                // the text taken from ErrorResponse.
                result = GeneratePreviewsResult.Failed(response.ErrorResponse.ErrorMessage);
            }

            return result;
        }

        private IntegrationMessage CreateMessage()
        {
            // Both paths travel as plain strings, the source file first and the previews directory
            // second.
            return new IntegrationMessage(
                "GenerateMaterialPreviews",
                new GenerateMaterialPreviewMessagePayload(
                    mFilePath.ToString(),
                    mPreviewsDirectoryPath.ToString()
                )
            );
        }

        private async Task<SendIntegrationMessageResult<GenerateMaterialPreviewResponse>> SendMessageAsync(IntegrationMessage message)
        {
            return await mMessageSender.SendMessageAsync<GenerateMaterialPreviewResponse>(message, mServiceMode, mCancellation).ConfigureAwait(false);
        }

        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;
        private readonly IMaxIntegrationMessageSender mMessageSender;
        private readonly FilePath mFilePath;
        private readonly DirectoryPath mPreviewsDirectoryPath;
        private readonly ServiceMode mServiceMode;
        private readonly CancellationToken mCancellation;
    }

    /// <summary>
    /// Bundles the action's inputs. The constructor's destDirectoryPath argument is exposed as
    /// PreviewsDirectoryPath.
    /// </summary>
    internal class GenerateMatFilePreviewsActionParams
    {
        public GenerateMatFilePreviewsActionParams(FilePath filePath, DirectoryPath destDirectoryPath, ServiceMode serviceMode, CancellationToken cancellation)
        {
            FilePath = filePath;
            ServiceMode = serviceMode;
            PreviewsDirectoryPath = destDirectoryPath;
            Cancellation = cancellation;
        }

        public FilePath FilePath { get; private set; }
        public DirectoryPath PreviewsDirectoryPath { get; private set; }
        public ServiceMode ServiceMode { get; private set; }
        public CancellationToken Cancellation { get; private set; }
    }
}
