/*
 * Resolves Revit family details for one file. If the file exists, details cached for it are reused
 * when the stored file identity equals the file's current identity. Otherwise, provided the
 * content is on disk, a GetFamilyDetails message is sent to Revit, and a successful response is
 * returned and also written back to the cache in the background. A missing file, missing content,
 * an unavailable service and Revit errors come back as result values, while the token checks throw
 * on cancellation.
 */
namespace Connecter.Components.Integration.Revit
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Connecter.DataAccess;
    using Connecter.IO;
    using sybelio.IO;

    using GetFamilyDetailsResult = Connecter.Model.GetFamilyDetailsResult;
    using RevitFamilyDetails = Connecter.Model.RevitFamilyDetails;

    internal class GetFamilyDetailsAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRevitMessageSender mRevitMessageSender;
        private readonly IFileContentService mFileContentService;
        private readonly ICachedRevitFileInfoDataProvider mCachedRevitFileInfoDataProvider;

        /// <summary>
        /// Path, mode and token come from the params object so ExecuteAsync needs no arguments; the
        /// same token flows to the cache lookup, the content check and the Revit call.
        /// </summary>
        private readonly FilePath mFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly CancellationToken mCancellation;

        public GetFamilyDetailsAction(
            IFileSystem fileSystem,
            IRevitMessageSender revitMessageSender,
            IFileContentService fileContentService,
            ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider,
            GetFamilyDetailsActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mRevitMessageSender = revitMessageSender;
            this.mFileContentService = fileContentService;
            this.mCachedRevitFileInfoDataProvider = cachedRevitFileInfoDataProvider;

            this.mFilePath = prms.FilePath;
            this.mServiceMode = prms.ServiceMode;
            this.mCancellation = prms.Cancellation;
        }

        /// <summary>
        /// Checks existence first, so a missing file yields a Failed result naming only the file
        /// name, e.g. "family.rfa is missing", without touching the cache or Revit.
        /// </summary>
        public async Task<GetFamilyDetailsResult> ExecuteAsync()
        {
            GetFamilyDetailsResult getFamilyDetailsResult = null;

            bool fileExists = await this.mFileSystem.FileExistsAsync(this.mFilePath).ConfigureAwait(false);
            if (fileExists)
            {
                getFamilyDetailsResult = await this.GetFamilyDetailsAsync().ConfigureAwait(false);
            }
            else
            {
                getFamilyDetailsResult = GetFamilyDetailsResult.Failed(string.Format("{0} is missing", this.mFilePath.FileName));
            }

            return getFamilyDetailsResult;
        }

        private async Task<GetFamilyDetailsResult> GetFamilyDetailsAsync()
        {
            GetFamilyDetailsResult getFamilyDetailsResult = null;
            // Stays true unless a usable cache entry is found, and while true it routes the call
            // to the content check and the Revit query below.
            bool match = true;

            RevitCachedFileInfo<RevitCachedFamilyDetails> cachedFamilyDetails = await
                        this.mCachedRevitFileInfoDataProvider.GetRevitCachedFamilyDetailsAsync(this.mFilePath, this.mCancellation)
                            .ConfigureAwait(false);

            // A cache entry is only used when it is valid and its recorded file identity equals
            // the one read now, so a file whose identity changed since caching is queried again.
            // The identity is read before the token is checked, so cancellation at this point
            // throws before the comparison.
            if (cachedFamilyDetails.IsValidCacheObject)
            {
                FileIdentity fileIdentity = this.mFileSystem.GetFileIdentity(this.mFilePath, false);
                this.mCancellation.ThrowIfCancellationRequested();
                if (fileIdentity == cachedFamilyDetails.Data.FileIdentity)
                {
                    getFamilyDetailsResult = GetFamilyDetailsResult.Successful(cachedFamilyDetails.Data.FamilyDetails);
                    match = false;
                }
            }

            if (match)
            {
                this.mCancellation.ThrowIfCancellationRequested();

                bool hasContent = await this.mFileContentService
                    .IsContentAvailableOnDiskAsync(this.mFilePath, this.mCancellation).ConfigureAwait(false);

                // Revit is only asked when the content is on disk; otherwise the separate
                // FileContentNotAvailableOnDisk result is returned and no message is sent.
                if (hasContent)
                {
                    getFamilyDetailsResult = await this.GetFamilyDetailsFromRevitAsync().ConfigureAwait(false);
                }
                else
                {
                    getFamilyDetailsResult = GetFamilyDetailsResult.FileContentNotAvailableOnDisk;
                }
            }

            return getFamilyDetailsResult;
        }

        /// <summary>
        /// Builds the request from the full path and maps the send outcome to three kinds of
        /// result: success with the converted details, ServiceNotAvailable when the sender reports
        /// that status, or Failed carrying the error response's message.
        /// </summary>
        private async Task<GetFamilyDetailsResult> GetFamilyDetailsFromRevitAsync()
        {
            GetFamilyDetailsResult getFamilyDetailsResult = null;

            var getFamilyDetails = new GetFamilyDetails(this.mFilePath.FullPath);

            var integrationMessage = IntegrationMessage.FromObject(getFamilyDetails);

            var sendIntegrationMessageResult = await
                        this.mRevitMessageSender.SendMessageAsync<GetFamilyDetailsResponse>(
                                integrationMessage,
                                this.mServiceMode,
                                this.mCancellation)
                            .ConfigureAwait(false);

            if (sendIntegrationMessageResult.IsSuccessful)
            {
                getFamilyDetailsResult = GetFamilyDetailsResult.Successful(
                    sendIntegrationMessageResult.Response.ToFamilyDetails());

                // The returned Task is discarded, so the caller gets its result while caching runs
                // on the thread pool; errors there are logged inside CacheDetailsAsync and never
                // reach this method.
                this.CacheDetailsAsync(getFamilyDetailsResult.FamilyDetails); //do not wait to return
            }
            else if (sendIntegrationMessageResult.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                getFamilyDetailsResult = GetFamilyDetailsResult.ServiceNotAvailable;
            }
            else
            {
                getFamilyDetailsResult = GetFamilyDetailsResult.Failed(sendIntegrationMessageResult.ErrorResponse.ErrorMessage);
            }

            return getFamilyDetailsResult;
        }

        /// <summary>
        /// Reads the file identity again when caching and stores it with the details, so the next
        /// lookup compares against the identity seen after Revit answered. Any exception, including
        /// one from the identity read, is logged and not rethrown.
        /// </summary>
        private Task CacheDetailsAsync(RevitFamilyDetails familyDetails)
        {
            return Task.Run(async () =>
                {
                    try
                    {
                        FileIdentity fileIdentity = this.mFileSystem.GetFileIdentity(this.mFilePath, false);

                        var cachedRevitFamilyDetails = RevitCachedFamilyDetails.WithFamilyDetails(familyDetails, fileIdentity);

                        await this.mCachedRevitFileInfoDataProvider.UpdateRevitCachedFamilyDetailsAsync(this.mFilePath, cachedRevitFamilyDetails)
                            .ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        sybelio.Diagnostics.Log.Error(exception, "Error while caching revit families");
                    }
                });
        }
    }
}
