/*
 * Generates preview images for a family file by asking an external service over an integration
 * message and collecting the images it writes. ExecuteAsync first checks that the file exists and
 * that its content is on disk. If both hold, GeneratePreviewsAsync picks a random temp folder,
 * sends a GetFamilyPreviews message naming that folder, and then ProcessResponse maps the reply to
 * a result. On success, every top-level file in the temp folder is passed through
 * RevitImageProcessor into the previews folder, and the final paths are returned.
 */
namespace Connecter.Components.Integration.Revit
{
    using sybelio.IO;
    using Connecter.IO;
    using Connecter.Model;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    internal class GenerateRevitFamilyPreviewsAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IRevitMessageSender mMessageSender;
        private readonly IFileContentService mFileContentService;
        private readonly FilePath mFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly int mRelativePixelSize;
        private readonly CancellationToken mCancellation;

        /// <summary>
        /// Not readonly, because GeneratePreviewsAsync assigns it; CreateMessage reads it, so it
        /// must be set before the message is built.
        /// </summary>
        private DirectoryPath mTempPreviewsDirectoryPath;
        private readonly DirectoryPath mPreviewsDirectoryPath;

        public GenerateRevitFamilyPreviewsAction(
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IRevitMessageSender messageSender,
            IFileContentService fileContentService,
            GenerateRevitFamilyPreviewsActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mMessageSender = messageSender;
            this.mSettingsManager = settingsManager;
            this.mFileContentService = fileContentService;

            this.mFilePath = prms.FilePath;
            this.mCancellation = prms.Cancellation;
            this.mServiceMode = prms.ServiceMode;
            this.mRelativePixelSize = prms.RelativePixelSize;
            this.mPreviewsDirectoryPath = prms.PreviewsDirectoryPath;
        }

        /// <summary>
        /// Runs the whole check-and-generate sequence on the thread pool. If the token is already
        /// cancelled before the work starts, the returned task is cancelled without running it.
        /// </summary>
        public Task<GenerateRevitPreviewsInFolderResult> ExecuteAsync()
        {
            return Task
                .Run(async () =>
                {
                    GenerateRevitPreviewsInFolderResult result = null;

                    // A missing file yields a Failed result, and the content service is never
                    // queried.
                    if (this.mFileSystem.FileExists(this.mFilePath))
                    {
                        bool isContentAvailableOnDisk = await this
                            .mFileContentService
                            .IsContentAvailableOnDiskAsync(this.mFilePath, this.mCancellation)
                            .ConfigureAwait(false);

                        if (isContentAvailableOnDisk)
                        {
                            result = await this
                                .GeneratePreviewsAsync()
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            // A file that exists but whose content is not on disk gives a distinct
                            // result, not a failure, and no message is sent.
                            result = GenerateRevitPreviewsInFolderResult.FileContentNotAvailableOnDisk;
                        }
                    }
                    else
                    {
                        result = GenerateRevitPreviewsInFolderResult.Failed(
                            "Cannot generate previews for missing file");
                    }

                    return result;
                },
                this.mCancellation);
        }

        /// <summary>
        /// Assigns the temp folder first, because the message sent next tells the service to write
        /// its previews there.
        /// </summary>
        private async Task<GenerateRevitPreviewsInFolderResult> GeneratePreviewsAsync()
        {
            this.mTempPreviewsDirectoryPath =
                this.mSettingsManager.GetRandomTempDataDirectory();

            // The disposable from GetOrCreateDirectoryForTemporaryUse stays open until
            // ProcessResponse returns, so the temp folder is read while this scope is still
            // active.
            using (this.mFileSystem.GetOrCreateDirectoryForTemporaryUse(
                this.mTempPreviewsDirectoryPath))
            {
                SendIntegrationMessageResult<GetFamilyPreviewsResponse> sendMessageResponse =
                    await this
                    .SendMessageAsync()
                    .ConfigureAwait(false);

                return this.ProcessResponse(sendMessageResponse);
            }
        }

        /// <summary>
        /// Maps the send result to one of three outcomes: success, which copies the previews;
        /// ServiceUnavailable, which becomes ServiceNotAvailable; and any other status, which
        /// becomes Failed with the error message from the response.
        /// </summary>
        private GenerateRevitPreviewsInFolderResult ProcessResponse(

            SendIntegrationMessageResult<GetFamilyPreviewsResponse> sendMessageResponse)
        {
            GenerateRevitPreviewsInFolderResult result;

            if (sendMessageResponse.IsSuccessful)
            {
                // Checks cancellation again after the reply arrives and before any files are
                // written to the previews folder, so a cancelled request leaves that folder
                // untouched.
                this.mCancellation.ThrowIfCancellationRequested();
                IEnumerable<FilePath> processedPreviewPaths = this.ProcessPreviewsInTempDir();
                result = GenerateRevitPreviewsInFolderResult.Successful(processedPreviewPaths);
            }
            else if (sendMessageResponse.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                result = GenerateRevitPreviewsInFolderResult.ServiceNotAvailable;
            }
            else
            {
                result = GenerateRevitPreviewsInFolderResult.Failed(
                    sendMessageResponse.ErrorResponse.ErrorMessage);
            }

            return result;
        }

        /// <summary>
        /// Ensures the destination folder exists, then handles only the top-level files of the temp
        /// folder.
        /// </summary>
        private IEnumerable<FilePath> ProcessPreviewsInTempDir()
        {
            List<FilePath> filePaths = new List<FilePath>();
            this.mFileSystem.CreateDirectoryIfNotExists(this.mPreviewsDirectoryPath);

            foreach (FilePath tempPreviewPath in this.mFileSystem.EnumerateFilePaths(
                this.mTempPreviewsDirectoryPath, "*", System.IO.SearchOption.TopDirectoryOnly))
            {
                // Keeps the temp file's name in the destination folder, then passes that path
                // through GetNextAvailableFilePath. The returned list holds these final paths, one
                // per temp file, in enumeration order.
                FilePath destPreviewPath = this.mPreviewsDirectoryPath.GetFilePath(
                    tempPreviewPath.FileName);
                destPreviewPath = this.mFileSystem.GetNextAvailableFilePath(destPreviewPath);

                RevitImageProcessor.ModifyBitmap(
                    this.mFileSystem,
                    tempPreviewPath,
                    destPreviewPath,
                    1200);

                filePaths.Add(destPreviewPath);
            }

            return filePaths;
        }

        /// <summary>
        /// Builds the request from the family path, the temp folder path and the relative pixel
        /// size, each path passed as a string.
        /// </summary>
        private IntegrationMessage CreateMessage()
        {
            return IntegrationMessage.FromObject(
                new GetFamilyPreviews(
                    this.mFilePath.ToString(),
                    this.mTempPreviewsDirectoryPath.ToString(),
                    new PreviewsSettings(
                        this.mRelativePixelSize)));
        }

        private async Task<SendIntegrationMessageResult<GetFamilyPreviewsResponse>> SendMessageAsync()
        {
            SendIntegrationMessageResult<GetFamilyPreviewsResponse> result =
                await this
                .mMessageSender
                .SendMessageAsync<GetFamilyPreviewsResponse>(
                    this.CreateMessage(),
                    this.mServiceMode,
                    this.mCancellation)
                .ConfigureAwait(false);

            return result;
        }
    }
}
