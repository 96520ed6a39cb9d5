/*
 * Runs material-file operations through one shared integration message sender. The three read
 * calls each build a one-shot action object from the injected services and a params bundle, run
 * it, and return its result. The four mutating calls first check that the files involved exist.
 * They then send a named IntegrationMessage and map the outcome to success, service-unavailable,
 * or a failure carrying the response's error text; on success they publish change events on
 * MessageBus. Availability mirrors the sender's status, and the sender's StatusChanged event is
 * re-raised as AvailabilityChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Connecter.Model;
using sybelio.IO;
using Connecter.DataAccess;
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Shared creation policy means the container hands every importer the same instance, so there
    /// is one StatusChanged subscription per container.
    /// </summary>
    [Export(typeof(IMatFilesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MatFilesManager : IMatFilesManager
    {
        /// <summary>
        /// The services are set once in the constructor. They are either used directly here or
        /// handed on to the action objects.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFileContentService mFileContentService;
        private readonly IMaxIntegrationMessageSender mMaxIntegrationMessageSender;
        private readonly ICachedMaterialsDataProvider mCachedMaterialsDataProvider;

        [ImportingConstructor]
        public MatFilesManager(IFileSystem fileSystem, ISettingsManager settingsManager, IPreviewsGenerator previewsGenerator, IFileContentService fileContentService, IMaxIntegrationMessageSender messageSender, ICachedMaterialsDataProvider cachedMaterialsDataProvider)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mPreviewsGenerator = previewsGenerator;
            mFileContentService = fileContentService;
            mMaxIntegrationMessageSender = messageSender;
            mCachedMaterialsDataProvider = cachedMaterialsDataProvider;
            // The handler re-raises without comparing old and new status. AvailabilityChanged
            // therefore fires on every sender status change, even one that leaves IsAvailable
            // unchanged.
            mMaxIntegrationMessageSender.StatusChanged += OnMaxIntegrationMessageSenderStatusChangedEventHandler;
        }

        /// <summary>
        /// The caller's token and caching options go into the action params. ServiceMode is passed
        /// as is here, while the other two read methods convert it with ToSenderServiceMode first.
        /// </summary>
        public async Task<GetMaterialsResult> GetMaterialsAsync(FilePath filePath, Connecter.ServiceMode serviceMode, ServiceCachingOptions cachingOptions, CancellationToken cancellation)
        {
            var action = new GetMaterialDataAction(mFileSystem, mSettingsManager, mPreviewsGenerator, mFileContentService, mMaxIntegrationMessageSender, mCachedMaterialsDataProvider, new GetMaterialDataActionParams(filePath, serviceMode, cachingOptions, cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This action gets only the file system, content service and sender. It does not receive
        /// the settings, previews or cache services that GetMaterialsAsync supplies.
        /// </summary>
        public async Task<GetMaterialsDetailsListResult> GetMaterialDetailsListAsync(FilePath filePath, Connecter.ServiceMode serviceMode, CancellationToken cancellation)
        {
            var action = new GetMaterialsDetailsListAction(mFileSystem, mFileContentService, mMaxIntegrationMessageSender, new GetMaterialsDataListActionParams(filePath, serviceMode.ToSenderServiceMode(), cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The destination directory and the caller's cancellation token go unchanged into the
        /// action params, which decide where previews are written.
        /// </summary>
        public async Task<GeneratePreviewsResult> GeneratePreviewsAsync(FilePath filePath, DirectoryPath destDirectoryPath, Connecter.ServiceMode serviceMode, CancellationToken cancellation)
        {
            var action = new GenerateMatFilePreviewsAction(mFileSystem, mFileContentService, mMaxIntegrationMessageSender, new GenerateMatFilePreviewsActionParams(filePath, destDirectoryPath, serviceMode.ToSenderServiceMode(), cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<MatFileActionResult> DeleteMaterialAsync(FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList, Connecter.ServiceMode serviceMode)
        {
            // The existence check comes before any message is built. A missing file yields Failed
            // with a fixed text and nothing is sent.
            bool fileExists = await mFileSystem.FileExistsAsync(filePath).ConfigureAwait(false);
            if (!fileExists)
                return MatFileActionResult.Failed("Cannot delete material from missing file");

            // The payload factory combines the file path with every details entry given, so
            // several materials can be removed by one message.
            var integrationMessage = new IntegrationMessage("DeleteMaterials", MaterialsMessagesPayloadFactory.CreateDeletePayload(filePath, materialDetailsList));
            // The method takes no token, so it passes CancellationToken.None and the caller cannot
            // cancel the wait for the reply.
            var sendIntegrationMessageResult = await mMaxIntegrationMessageSender.SendMessageAsync<Integration.GenericResponse>(integrationMessage, serviceMode.ToSenderServiceMode(), CancellationToken.None).ConfigureAwait(false);

            // All four mutating methods map the outcome in the same order: IsSuccessful first,
            // then ServiceUnavailable to the shared ServiceNotAvailable value, and any other
            // status to Failed with the response's error message.
            if (sendIntegrationMessageResult.IsSuccessful)
            {
                // The publish task is not awaited, so the success result returns without waiting
                // for event handlers to finish.
                MessageBus.PublishEventAsync(new MaterialsDeletedInMatFile(filePath, materialDetailsList));
                return MatFileActionResult.Successful();
            }
            else if (sendIntegrationMessageResult.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                return MatFileActionResult.ServiceNotAvailable;
            }
            else
            {
                return MatFileActionResult.Failed(sendIntegrationMessageResult.ErrorResponse.ErrorMessage);
            }
        }

        public async Task<MatFileActionResult> RenameMaterialAsync(MaxMaterialDetails materialDetails, string newName, Connecter.ServiceMode serviceMode)
        {
            bool materialFileExists = await mFileSystem.FileExistsAsync(materialDetails.FilePath).ConfigureAwait(false);
            if (!materialFileExists)
                return MatFileActionResult.Failed("Cannot rename material in missing file");

            // The index and current name come from materialDetails, and newName is the only new
            // value in the payload.
            var message = new IntegrationMessage("RenameMaterial", new RenameMaterialMessagePayload(materialDetails.FilePath.FullPath, materialDetails.Index, materialDetails.Name, newName));
            var sendIntegrationMessageResponse = await mMaxIntegrationMessageSender.SendMessageAsync<Integration.GenericResponse>(message, serviceMode.ToSenderServiceMode(), CancellationToken.None).ConfigureAwait(false);

            if (sendIntegrationMessageResponse.IsSuccessful)
            {
                // The event receives materialDetails exactly as passed in. newName is not included
                // in it.
                MessageBus.PublishEventAsync(new MaterialRenamedInMatFile(materialDetails));

                return MatFileActionResult.Successful();
            }
            else if (sendIntegrationMessageResponse.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                return MatFileActionResult.ServiceNotAvailable;
            }
            else
            {
                return MatFileActionResult.Failed(sendIntegrationMessageResponse.ErrorResponse.ErrorMessage);
            }
        }
        
        public async Task<MatFileActionResult> CopyMaterialAsync(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath, Connecter.ServiceMode serviceMode)
        {
            // The source is checked before the destination. When both files are missing, the
            // result names the source.
            bool sourceMaterialFileExists = await mFileSystem.FileExistsAsync(sourceFilePath).ConfigureAwait(false);
            if (!sourceMaterialFileExists)
                return MatFileActionResult.Failed("Cannot copy material from missing file");

            bool destinationMaterialFileExists = await mFileSystem.FileExistsAsync(destinationFilePath).ConfigureAwait(false);
            if (!destinationMaterialFileExists)
                return MatFileActionResult.Failed("Cannot copy material to missing file");

            var integratiomMessage = new IntegrationMessage("CopyMaterials", MaterialsMessagesPayloadFactory.CreateCopyPayload(sourceFilePath, sourceMaterialDetailsList, destinationFilePath));
            var sendIntegrationMessageResult = await mMaxIntegrationMessageSender.SendMessageAsync<Integration.GenericResponse>(integratiomMessage, serviceMode.ToSenderServiceMode(), CancellationToken.None).ConfigureAwait(false);
           
            if (sendIntegrationMessageResult.IsSuccessful)
            {
                // Only the destination file gets an event, and the copied details list is not
                // published.
                MessageBus.PublishEventAsync(new MaterialsAddedToMatFile(destinationFilePath));
                return MatFileActionResult.Successful();
            }
            if (sendIntegrationMessageResult.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                return MatFileActionResult.ServiceNotAvailable;
            }
            else
            {
                return MatFileActionResult.Failed(sendIntegrationMessageResult.ErrorResponse.ErrorMessage);
            }
        }

        public async Task<MatFileActionResult> MoveMaterialAsync(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath, Connecter.ServiceMode serviceMode)
        {
            bool sourceMaterialFileExists = await mFileSystem.FileExistsAsync(sourceFilePath).ConfigureAwait(false);
            if (!sourceMaterialFileExists)
                return MatFileActionResult.Failed("Cannot move material from missing file");

            bool destinationMaterialFileExists = await mFileSystem.FileExistsAsync(destinationFilePath).ConfigureAwait(false);
            if (!destinationMaterialFileExists)
                return MatFileActionResult.Failed("Cannot move material to missing file");

            // Apart from the message name and payload factory, this follows the same steps as
            // CopyMaterialAsync: check both files, send, then map the result.
            var integrationMessage = new IntegrationMessage("MoveMaterials", MaterialsMessagesPayloadFactory.CreateMovePayload(sourceFilePath, sourceMaterialDetailsList, destinationFilePath));
            var sendIntegrationMessageResult = await mMaxIntegrationMessageSender.SendMessageAsync<Integration.GenericResponse>(integrationMessage, serviceMode.ToSenderServiceMode(), CancellationToken.None).ConfigureAwait(false);

            if (sendIntegrationMessageResult.IsSuccessful)
            {
                // On success two events go out: added for the destination first, then deleted for
                // the source with the moved details list.
                MessageBus.PublishEventAsync(new MaterialsAddedToMatFile(destinationFilePath));
                MessageBus.PublishEventAsync(new MaterialsDeletedInMatFile(sourceFilePath, sourceMaterialDetailsList));
                return MatFileActionResult.Successful();
            }
            else if (sendIntegrationMessageResult.Status == SendIntegrationMessageStatus.ServiceUnavailable)
            {
                return MatFileActionResult.ServiceNotAvailable;
            }
            else
            {
                return MatFileActionResult.Failed(sendIntegrationMessageResult.ErrorResponse.ErrorMessage);
            }
        }

        /// <summary>
        /// The value is read from the sender's current status on each access. Any status other than
        /// Available reads as false.
        /// </summary>
        public bool IsAvailable => mMaxIntegrationMessageSender.Status == MessageSenderStatus.Available;

        public event EventHandler AvailabilityChanged;

        private void RaiseAvailabilityChanged()
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe between the null
            // check and the call from causing a null reference.
            var eventHandler = AvailabilityChanged;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The sender and args from the message sender are ignored. The event is re-raised with
        /// this instance as sender and EventArgs.Empty.
        /// </summary>
        private void OnMaxIntegrationMessageSenderStatusChangedEventHandler(object sender, EventArgs e)
        {
            RaiseAvailabilityChanged();
        }
    }
}
