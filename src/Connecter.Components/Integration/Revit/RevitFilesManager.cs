/*
 * Gives access to Revit files as one shared component. It reads a file's Revit version locally
 * with RevitFileReader, either from a caller's stream or from a file path whose content must
 * already be on disk. Family details, family types and preview generation each build an action
 * object from the injected services and await its ExecuteAsync. Changing an RFA preview, creating
 * materials and converting assets send an IntegrationMessage through IRevitMessageSender in
 * Dedicated mode and turn the send status into a RevitActionResult. Availability follows the
 * sender's status, and each StatusChanged event from the sender is raised again as
 * AvailabilityChanged.
 */
namespace Connecter.Components.Integration.Revit
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model;
    using sybelio.IO;
    using Sybelio.FileFormats.Revit;

    /// <summary>
    /// Both contracts are exported with the Shared policy, so code that imports either interface
    /// gets this same instance and shares its single sender subscription.
    /// </summary>
    [Export(typeof(IRevitFilesReader))]
    [Export(typeof(IRevitFamiliesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevitFilesManager : IRevitFilesReader, IRevitFamiliesManager
    {
        private readonly IFileSystem mFileSystem;
        private readonly RevitFileReader mRevitFileReader;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFileContentService mFileContentService;
        private readonly IRevitMessageSender mRevitMessageSender;
        private readonly ICachedRevitFileInfoDataProvider mCachedRevitFileInfoDataProvider;
        
        [ImportingConstructor]
        public RevitFilesManager(
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IPreviewsGenerator previewsGenerator,
            IRevitMessageSender revitMessageSender,
            IFileContentService fileContentService,
            ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider)
        {
            this.mFileSystem = fileSystem;
            this.mSettingsManager = settingsManager;
            // The file reader is the only dependency created here rather than injected, and both
            // GetRevitVersionAsync overloads use it.
            this.mRevitFileReader = new RevitFileReader();
            this.mPreviewsGenerator = previewsGenerator;
            this.mRevitMessageSender = revitMessageSender;
            this.mFileContentService = fileContentService;
            this.mCachedRevitFileInfoDataProvider = cachedRevitFileInfoDataProvider;

            // The subscription starts at construction, so AvailabilityChanged listeners hear every
            // later status change. The sender's delegate also keeps a reference to this manager.
            this.mRevitMessageSender.StatusChanged += this.OnIntegrationMessageSenderStatusChangedEventHandler;
        }

        public bool IsAvailable
        {
            get
            {
                // Only the Available status counts. Every other status reports false.
                return (this.mRevitMessageSender.Status == MessageSenderStatus.Available);
            }
        }

        public event EventHandler AvailabilityChanged;
        
        /// <summary>
        /// The caller keeps ownership of the stream, because it is not disposed here. The result is
        /// WithVersion when the reader found a version and WithoutVersion when it did not.
        /// </summary>
        public async Task<GetRevitVersionResult> GetRevitVersionAsync(Stream stream, CancellationToken cancellation)
        {
            var readVersionResult = await this.mRevitFileReader.ReadVersionAsync(stream).ConfigureAwait(false);
            var result = readVersionResult.HasVersion
                ? GetRevitVersionResult.WithVersion(readVersionResult.Version)
                : GetRevitVersionResult.WithoutVersion;

            return result;
        }

        public async Task<GetRevitVersionResult> GetRevitVersionAsync(FilePath filePath, CancellationToken cancellation)
        {
            // The disk check comes first. A file whose content is not local returns
            // FileContentNotAvailableOnDisk and no stream is ever opened.
            var isContentAvailable = await this.mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
            if (isContentAvailable)
            {
                // The using block disposes the file stream after the awaited read finishes, even
                // if the read throws.
                using (var fileStream = this.mFileSystem.OpenFileStreamForReading(filePath))
                {
                    var readVersionResult = await this.mRevitFileReader.ReadVersionAsync(fileStream).ConfigureAwait(false);
                    var result = readVersionResult.HasVersion
                        ? GetRevitVersionResult.WithVersion(readVersionResult.Version)
                        : GetRevitVersionResult.WithoutVersion;

                    return result;
                }
            }
            else
            {
                return GetRevitVersionResult.FileContentNotAvailableOnDisk;
            }
        }

        public async Task<GetFamilyDetailsResult> GetFamilyDetailsAsync(FilePath filePath, CancellationToken cancellation)
        {
            // Family details are always requested in Dedicated mode. Family types and previews
            // instead take the caller's Connecter.ServiceMode and convert it with
            // ToSenderServiceMode.
            var action = new GetFamilyDetailsAction(
                this.mFileSystem,
                this.mRevitMessageSender,
                this.mFileContentService,
                this.mCachedRevitFileInfoDataProvider,
                new GetFamilyDetailsActionParams(filePath, ServiceMode.Dedicated, cancellation));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The caching options go to the action unchanged. The action also gets the cached
        /// file-info provider, so caching is decided there and not in this method.
        /// </summary>
        public async Task<GetRevitFamilyTypesResult> GetFamilyTypesAsync(FilePath filePath, Connecter.ServiceMode serviceMode, ServiceCachingOptions cachingOptions, CancellationToken cancellation)
        {
            var action = new GetRevitFamilyTypesAction(
                this.mFileSystem,
                this.mRevitMessageSender,
                this.mFileContentService,
                this.mCachedRevitFileInfoDataProvider,
                new GetRevitFamilyTypesActionParams(filePath, serviceMode.ToSenderServiceMode(), cachingOptions, cancellation));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The message carries the full path and default PreviewsSettings. It is sent with
        /// CancellationToken.None, so once started the request cannot be cancelled by the caller.
        /// </summary>
        public async Task<RevitActionResult> ChangeRfaFilePreviewAsync(FilePath familyFilePath)
        {
            var message = new ChangeRfaFilePreview(familyFilePath.FullPath, new PreviewsSettings());
            var sendResult = await this.mRevitMessageSender.SendMessageAsync<ChangeRfaFilePreviewResponse>(
                IntegrationMessage.FromObject(message),
                ServiceMode.Dedicated,
                CancellationToken.None).ConfigureAwait(false);

            RevitActionResult revitActionResult = null;

            // A successful send maps to Successful. A Failed send takes its error text from
            // ErrorResponse.ErrorMessage, and ServiceUnavailable maps to ServiceNotAvailable.
            if (sendResult.IsSuccessful)
            {
                revitActionResult = RevitActionResult.Successful;
            }
            else
            {
                switch (sendResult.Status)
                {
                    case SendIntegrationMessageStatus.Failed:
                        revitActionResult = RevitActionResult.Failed(new RevitActionError(sendResult.ErrorResponse.ErrorMessage));
                        break;
                    case SendIntegrationMessageStatus.ServiceUnavailable:
                        revitActionResult = RevitActionResult.ServiceNotAvailable;
                        break;
                }
            }

            return revitActionResult;
        }

        /// <summary>
        /// This action gets the settings manager but not the cached file-info provider. The
        /// destination directory decides where its output goes.
        /// </summary>
        public async Task<GenerateRevitPreviewsInFolderResult> GenerateFamilyPreviewsAsync(FilePath filePath, DirectoryPath destDirectoryPath, Connecter.ServiceMode serviceMode, CancellationToken cancellation)
        {
            var action = new GenerateRevitFamilyPreviewsAction(
                this.mFileSystem,
                this.mSettingsManager,
                this.mRevitMessageSender,
                this.mFileContentService,
                new GenerateRevitFamilyPreviewsActionParams(filePath, destDirectoryPath, serviceMode.ToSenderServiceMode(), 1200, cancellation));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the folder previews above, this action also gets the previews generator, the
        /// cached file-info provider and the caller's caching options.
        /// </summary>
        public async Task<GenerateRevitFamilyTypesPreviewsResult> GenerateFamilyTypesThumbnailAsync(FilePath filePath, Connecter.ServiceMode serviceMode, ServiceCachingOptions cachingOptions, CancellationToken cancellation)
        {
            var action = new GenerateFamilyTypesThumbnailAction(
                this.mFileSystem,
                this.mSettingsManager,
                this.mRevitMessageSender,
                this.mPreviewsGenerator,
                this.mFileContentService,
                this.mCachedRevitFileInfoDataProvider,
                new GenerateFamilyTypesThumbnailActionParams(filePath, serviceMode.ToSenderServiceMode(), 256, cachingOptions, cancellation));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<RevitActionResult> CreateMaterialAsync(FilePath materialLibraryFilePath, IEnumerable<CreateMaterialInRevitParams> materialParametersList)
        {
            // ToArray enumerates materialParametersList once, before sending. A lazy sequence is
            // therefore fully evaluated, and any exception it throws happens before a message is
            // built.
            var message = new CreateMaterial(materialLibraryFilePath.FullPath, materialParametersList.ToArray());
            var sendResult = await this.mRevitMessageSender.SendMessageAsync<CreateMaterialResponse>(
                IntegrationMessage.FromObject(message),
                ServiceMode.Dedicated,
                CancellationToken.None).ConfigureAwait(false);

            // The switch is on Status directly, not on IsSuccessful. Any status other than the
            // three handled ones becomes a Failed result carrying a fixed text message.
            switch (sendResult.Status)
            {
                case SendIntegrationMessageStatus.Successful:
                    return RevitActionResult.Successful;
                case SendIntegrationMessageStatus.Failed:
                    return RevitActionResult.Failed(new RevitActionError(sendResult.ErrorResponse.ErrorMessage));
                case SendIntegrationMessageStatus.ServiceUnavailable:
                    return RevitActionResult.ServiceNotAvailable;
                default:
                    return RevitActionResult.Failed("Message status not supported");
            }
        }

        public async Task<RevitActionResult> ConvertAssetsToFamilyAsync(FilePath familyFilePath, IEnumerable<FilePath> assetFilePathsToConvert)
        {
            // The asset paths become full-path strings in their input order. The family path is
            // the second argument to the message constructor.
            var message = new ConvertAssetsToFamily(assetFilePathsToConvert.Select(p => p.FullPath).ToArray(), familyFilePath.FullPath);
            var sendResult = await this.mRevitMessageSender.SendMessageAsync<ConvertAssetsToFamilyResponse>(
                IntegrationMessage.FromObject(message),
                ServiceMode.Dedicated,
                CancellationToken.None).ConfigureAwait(false);

            RevitActionResult revitActionResult = null;

            if (sendResult.IsSuccessful)
            {
                revitActionResult = RevitActionResult.Successful;
            }
            else
            {
                switch (sendResult.Status)
                {
                    case SendIntegrationMessageStatus.Failed:
                        revitActionResult = RevitActionResult.Failed(new RevitActionError(sendResult.ErrorResponse.ErrorMessage));
                        break;
                    case SendIntegrationMessageStatus.ServiceUnavailable:
                        revitActionResult = RevitActionResult.ServiceNotAvailable;
                        break;
                }
            }

            return revitActionResult;
        }

        private void RaiseAvailabilityChanged()
        {
            // The handler is copied to a local first, so a listener unsubscribing on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            var availablityChanged = this.AvailabilityChanged;
            availablityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The sender's arguments are dropped. Listeners receive this manager and EventArgs.Empty,
        /// and must read IsAvailable to learn the new state.
        /// </summary>
        private void OnIntegrationMessageSenderStatusChangedEventHandler(object sender, EventArgs e)
        {
            this.RaiseAvailabilityChanged();
        }
    }
}
