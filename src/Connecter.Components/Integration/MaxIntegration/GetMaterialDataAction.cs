/*
 * Fetches the list of materials in one material file, either from a cache or by messaging an
 * external integration service and loading the preview images that come back. ExecuteAsync first
 * checks that the file exists. GetMaterialsDataAsync then tries the cache, and on a miss calls
 * GetMaterialsDataFromMaxAsync. That method creates a temporary directory, sends a request naming
 * the file and that directory, and turns the reply into MaxMaterialInfo objects through
 * ProcessResponseAsync. It then passes them to CacheMaterialAsync and deletes the directory. All
 * steps share the file path, service mode, caching options and cancellation token fixed at
 * construction, plus the previews directory path set just before the message is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter;
using Connecter.IO;
using Connecter.Model;
using Connecter.DataAccess;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Holds one file path and one set of options, so each instance answers questions about a
    /// single material file.
    /// </summary>
    internal class GetMaterialDataAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFileContentService mFileContentService;
        private readonly IMaxIntegrationMessageSender mMessageSender;
        private readonly ICachedMaterialsDataProvider mCachedMaterialsDataProvider;

        public GetMaterialDataAction( 
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IPreviewsGenerator previewsGenerator,
            IFileContentService fileContentService,
            IMaxIntegrationMessageSender messageSender,
            ICachedMaterialsDataProvider cachedMaterialsDataProvider,
            GetMaterialDataActionParams prms )
        {
            this.mFileSystem = fileSystem;
            this.mMessageSender = messageSender;
            this.mSettingsManager = settingsManager;
            this.mFileContentService = fileContentService;
            this.mPreviewsGenerator = previewsGenerator;
            this.mCachedMaterialsDataProvider = cachedMaterialsDataProvider;

            this.mFilePath = prms.FilePath;
            // The service mode is converted here with ToSenderServiceMode and is used only as the
            // mode argument of the sender call in SendMessageAsync.
            this.mServiceMode = prms.ServiceMode.ToSenderServiceMode();
            this.mCachingOptions = prms.CachingOptions;
            this.mCancellation = prms.Cancellation;
        }

        public Task<GetMaterialsResult> ExecuteAsync()
        {
            // The token is given to Task.Run, so a token already cancelled stops the work before
            // it starts. A missing file gives a Failed result rather than an exception.
            return Task.Run(async () =>
            {
                if (this.mFileSystem.FileExists(this.mFilePath) == false)
                    return GetMaterialsResult.Failed("The material file is missing");

                return await GetMaterialsDataAsync().ConfigureAwait(false);

            }, this.mCancellation);
        }

        private async Task<GetMaterialsResult> GetMaterialsDataAsync()
        {
            GetMaterialsResult response = null;
            bool loadFromMax = true;

            // IgnoreCache and DoNotCache both skip the cache read. Only DoNotCache also skips the
            // write in CacheMaterialAsync, so IgnoreCache still refreshes the cache.
            if (this.mCachingOptions != ServiceCachingOptions.IgnoreCache && this.mCachingOptions != ServiceCachingOptions.DoNotCache)
            {
                var cachedMatFileInfo = await this.mCachedMaterialsDataProvider.GetMatFileInfoAsync(
                    this.mFilePath, this.mCancellation).ConfigureAwait(false);

                // A cached entry counts only if at least one material has thumbnails. An entry
                // with none is treated as a miss.
                if (cachedMatFileInfo != null && cachedMatFileInfo.Materials.Any(m => m.PreviewThumbnails.Any()))
                {
                    var fileIdentity = this.mFileSystem.GetFileIdentity(this.mFilePath, false);

                    // The identity stored when the entry was written must equal the current one.
                    // If the file has changed since then, the data is loaded again from the
                    // service.
                    if (fileIdentity == cachedMatFileInfo.FileIdentity)
                    {
                        response = GetMaterialsResult.Successful(CreateMaterialInfoList(cachedMatFileInfo));
                        loadFromMax = false;
                    }
                }
            }

            if (loadFromMax)
            {
                // A NotAvailable sender status skips the request entirely. A request that is sent
                // but reports ServiceUnavailable maps to this same result later on.
                if (this.mMessageSender.Status == MessageSenderStatus.NotAvailable)
                    response = GetMaterialsResult.ServiceNotAvailable;
                else
                    response = await GetMaterialsDataFromMaxAsync().ConfigureAwait(false);
            }

            return response;
        }

        private async Task<GetMaterialsResult> GetMaterialsDataFromMaxAsync()
        {
            // This check runs before any temporary directory is created, so an early return leaves
            // nothing to clean up.
            var isContentAvailable = await this.mFileContentService.IsContentAvailableOnDiskAsync(
                 this.mFilePath, this.mCancellation).ConfigureAwait(false);

            if (!isContentAvailable)
                return GetMaterialsResult.FileContentNotAvailableOnDisk;
          
            GetMaterialsResult response = null;

            // A new random directory is used on each call. It is stored in a field because
            // SendMessageAsync puts this path into the request message.
            this.mPreviewsDirectoryPath = this.mSettingsManager.GetRandomTempDataDirectory();

            try
            {
                this.mFileSystem.CreateDirectoryIfNotExists(this.mPreviewsDirectoryPath);

                var sendResult = await SendMessageAsync().ConfigureAwait(false);

                if (sendResult.IsSuccessful)
                {
                    response = await ProcessResponseAsync(sendResult.Response).ConfigureAwait(false);

                    // The returned task is not awaited, so caching runs alongside the return of
                    // the response and cannot change it.
                    CacheMaterialAsync(response.Materials);

                }
                else
                {
                    // Any failure other than ServiceUnavailable is reported with the error message
                    // from the service's error response.
                    if (sendResult.Status == SendIntegrationMessageStatus.ServiceUnavailable)
                        response = GetMaterialsResult.ServiceNotAvailable;
                    else
                        response = GetMaterialsResult.Failed(sendResult.ErrorResponse.ErrorMessage);
                }
            }
            finally //always delete the directory with previews
            {
                // This runs on success, failure and exceptions alike. On success the preview files
                // have already been read into bitmaps by ProcessResponseAsync.
                this.mFileSystem.DeleteDirectoryAsync(this.mPreviewsDirectoryPath, false, false);
            }

            return response;
        }

        private async Task<GetMaterialsResult> ProcessResponseAsync( GetMaterialsDataResponse response )
        {
            this.mCancellation.ThrowIfCancellationRequested();

            List<MaxMaterialInfo> materials = new List<MaxMaterialInfo>();

            //Read the Max response and generate the previews
            for (int i = 0; i < response.Materials.Length; ++i)
            {
                // Checking before each material and each preview makes a cancelled request throw
                // OperationCanceledException between steps instead of finishing the whole list.
                this.mCancellation.ThrowIfCancellationRequested();

                Material material = response.Materials[i];

                List<System.Windows.Media.Imaging.BitmapSource> previews = new List<System.Windows.Media.Imaging.BitmapSource>();

                foreach (Preview preview in material.Previews)
                {
                    this.mCancellation.ThrowIfCancellationRequested();

                    var generatePreviewResult = await this.mPreviewsGenerator.GenerateFullSizePreviewForAsync(
                        preview.FilePath, this.mCancellation).ConfigureAwait(false);

                    // Failed previews are skipped, so a material can end with an empty preview
                    // list. If every material does, CacheMaterialAsync deletes the cache entry.
                    if( generatePreviewResult.IsSuccessful)
                        previews.Add( generatePreviewResult.Bitmap );
                }

                // An index of zero or less from the service is replaced with the 1-based position
                // in the response. For example, the third material with Index 0 gets 3.
                materials.Add(new MaxMaterialInfo(this.mFilePath, 
                    material.Index > 0 ? material.Index : i + 1, 
                    material.Name,
                    material.MaterialsCount,
                    Renderers.TryGetRendererByName(material.RendererUsedForPreviews), previews));
            }

            return GetMaterialsResult.Successful(materials);
        }      

        private async Task<SendIntegrationMessageResult<GetMaterialsDataResponse>> SendMessageAsync()
        {
            var message = MaterialsMessagesFactory.CreateGetMaterialsDataMessage(this.mFilePath, this.mPreviewsDirectoryPath);
            return await this.mMessageSender.SendMessageAsync<GetMaterialsDataResponse>(message, this.mServiceMode, this.mCancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps cached entries field by field, and ToArray builds the list at once rather than
        /// reading the cache data lazily later.
        /// </summary>
        private static IEnumerable<MaxMaterialInfo> CreateMaterialInfoList(
            CachedMatFileInfo cachedMatFileInfo)
        {
            return
                cachedMatFileInfo
                .Materials
                .Select(m => new MaxMaterialInfo(m.MaterialFilePath, m.Index, m.Name, m.MaterialsCount, m.RendererUsedForPreviews, m.PreviewThumbnails))
                .ToArray();
        }

        private Task CacheMaterialAsync(IEnumerable<MaxMaterialInfo> materials)
        {
            // Returns a completed task so the caller gets the same kind of result whether or not
            // anything is cached.
            if (this.mCachingOptions == ServiceCachingOptions.DoNotCache)
                return Task.FromResult(true);

            return Task.Run(async () =>
            {
                // With no thumbnails at all, the stale entry is removed instead of storing one
                // that GetMaterialsDataAsync would reject anyway.
                if (materials.Any(m => m.PreviewThumbnails.Any()))
                {
                    try
                    {
                        // The identity is read at caching time, and a later cache lookup compares
                        // it with the file's identity at that time.
                        var fileIdentity = this.mFileSystem.GetFileIdentity(this.mFilePath, false);

                        var cachedMatFileInfo = new CachedMatFileInfo(this.mFilePath, fileIdentity, materials);

                        await this.mCachedMaterialsDataProvider.UpdateMatFileInfoAsync(cachedMatFileInfo).ConfigureAwait(false);
                    }
                    catch( Exception ex)
                    {
                        // Errors while writing the cache are logged and dropped, because no caller
                        // awaits this task.
                        Log.Error(ex, "Error while caching material");
                    }
                }
                else
                {
                    await this.mCachedMaterialsDataProvider.DeleteMatFileInfoAsync(this.mFilePath).ConfigureAwait(false);
                }

            });
        }

        private readonly FilePath mFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly ServiceCachingOptions mCachingOptions;
        private readonly CancellationToken mCancellation;
        /// <summary>
        /// Not readonly because it is assigned on each call to GetMaterialsDataFromMaxAsync, not in
        /// the constructor.
        /// </summary>
        private DirectoryPath mPreviewsDirectoryPath;
    }
}
