/*
 * Sets up the integration feature and keeps its plugins current. IntegrationComponent prepares the
 * component's data directory, two document synchronizers and a messaging manager; it initializes
 * them in Initialize and runs the synchronizers in Start. The registry classes describe plugin
 * entries and their downloadable packages. IntegrationsUpdateManager registers a background
 * process and, on Start, applies built-in plugin versions and then the online repository. A shared
 * async lock keeps that startup run and manual checks from overlapping. A tool plugin exposes the
 * manual check and becomes unavailable once a HideInternalFeaturesMessage arrives.
 */
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Components.MessageLogViewer;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Integration;
using Connecter.Integration.IntegrationUpdates;
using Connecter.Services;
using Connecter.Threading;
using Connecter.Web;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// With the Shared creation policy, the composition container hands out a single instance for
    /// every import of this part.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class IntegrationComponent : ApplicationComponentBase
    {
        /// <summary>
        /// Subdirectory name appended to the settings manager's components data directory to form
        /// this component's working directory.
        /// </summary>
        const string ComponentName = "Integration";

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IIntegrationPluginsService mIntegrationPluginsService;
        private readonly IIntegrationMessageLogger mIntegrationMessageLogger;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly IMessageLogViewerPresenterService mMessageLogViewerPresenterService;

        private readonly MessagingManager mMessagingManager;
        private readonly IntegrationSettings mIntegratinoSettings;

        /// <summary>
        /// Initialize prepares every synchronizer in this array, and Start runs them in array
        /// order.
        /// </summary>
        private readonly IDocumentSynchronizer[] mDocSynchronizers;

        [ImportingConstructor]
        public IntegrationComponent(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            IMultiButtonDialog multiButtonDialog,
            IFolderBrowserDialog folderBrowserDialog,
            ISettingsManager settingsManager,
            IIntegrationPluginsService integrationPluginsService,
            IntegrationSettings integrationSettings,
            IBackgroundProcessesManager backgroundProcessesManager,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager,
            [ImportMany]IEnumerable<IMessageHandler> messageHandlers,
            IMessageLogViewerPresenterService messageLogViewerPresenterService)
        {
            mMessageDialog = messageDialog;
            mIntegrationPluginsService = integrationPluginsService;
            mMultiButtonDialog = multiButtonDialog;
            mFolderBrowserDialog = folderBrowserDialog;
            mIntegratinoSettings = integrationSettings;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mMessageLogViewerPresenterService = messageLogViewerPresenterService;

            // ComponentDirectory is set before anything else because both synchronizers below take
            // it, directly or through the settings object.
            integrationSettings.ComponentDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
            mFileSystem = fileSystem;
            fileSystem.CreateDirectoryIfNotExistsAsync(integrationSettings.ComponentDirectory);
            // The messaging manager below receives this same logger instance.
            mIntegrationMessageLogger = new NoLoggingIntegrationMessageLogger();
            
            var documentSynchronizer = new DocumentsSynchronizer(
                fileSystem,
                settingsManager,
                itemPreviewWithStudioGenerationManager,
                integrationSettings.ComponentDirectory,
                useCompatibilityMode: false);

            // The general DocumentsSynchronizer comes first, ahead of the settings-specific
            // synchronizer, so it is also initialized and run first.
            mDocSynchronizers = new IDocumentSynchronizer[]
            {
                documentSynchronizer,
                new IntegrationSettingsDocumentSynchronizer(fileSystem, settingsManager, integrationSettings, itemPreviewWithStudioGenerationManager)
            };

            mMessagingManager = new MessagingManager(fileSystem, settingsManager, messageHandlers, mIntegrationMessageLogger);

            // The file paths of the first synchronizer's tags, root folders and settings documents
            // are copied into the shared IntegrationSettings object.
            mIntegratinoSettings.TagsFilePath = documentSynchronizer.TagsDoc.FilePath;
            mIntegratinoSettings.RootFoldersFilePath = documentSynchronizer.RootFoldersDoc.FilePath;
            mIntegratinoSettings.SettingsDocumentFilePath = documentSynchronizer.SettingsDoc.FilePath;
        }

        /// <summary>
        /// The order is directories, then each synchronizer's Initialize, then the messaging
        /// manager, which receives the background process manager. Returning Keep leaves the
        /// component loaded.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            EnsureDirectories();

            foreach (var docSync in mDocSynchronizers)
                docSync.Initialize();

            mMessagingManager.Initialize(mBackgroundProcessesManager);

            return AppComponentInitResult.Keep;
        }

        /// <summary>
        /// Relies on Initialize having already prepared each synchronizer; this only calls Run on
        /// them.
        /// </summary>
        public override void Start()
        {
            foreach (var docSync in mDocSynchronizers)
                docSync.Run();
        }

        /// <summary>
        /// Only the messaging manager is disposed here; the synchronizers are left as they are.
        /// </summary>
        public override void ReleaseResources()
        {
            mMessagingManager.Dispose();
        }

        /// <summary>
        /// Creates IntegrationDirectory, which is a different path from ComponentDirectory, which
        /// the constructor creates.
        /// </summary>
        private void EnsureDirectories()
        {
            try
            {
                mFileSystem.CreateDirectoryIfNotExists(mIntegratinoSettings.IntegrationDirectory);
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so Initialize still goes on to the
                // synchronizers and the messaging manager.
                Log.Error(ex, "Error while initializing working directories");
            }
        }
    }
}

namespace Connecter.Integration
{
    /// <summary>
    /// Top-level registry data, holding one entry per plugin.
    /// </summary>
    class IntegrationPluginRegistryData
    {
        public PluginRegistryEntry[] Plugins { get; set; }
    }

    /// <summary>
    /// Declares metadata for a single plugin, including all available packages.
    /// </summary>
    class PluginRegistryEntry
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public VersionInfo IntegrationVersion { get; set; }
        /// <summary>
        /// Each entry can list several packages, each with its own version and download URL.
        /// </summary>
        public PluginPackageInfo[] Packages { get; set; }

        public override string ToString()
        {
            return $" Name: {Name}, ID: {ID}, IntegrationVersion {IntegrationVersion}";
        }
    }

    class PluginPackageInfo
    {
        public Guid ID { get; set; }
        public VersionInfo Version { get; set; }
        public int ContentVersion { get; set; }
        public string DownloadUrl { get; set; }

        /// <summary>
        /// The manifest carries only Version and ContentVersion; ID and DownloadUrl are not
        /// included.
        /// </summary>
        public PackageManifest CreateManifest()
        {
            return new PackageManifest(Version, ContentVersion);
        }

        /// <summary>
        /// Pairs the downloaded bytes with a manifest built from this package's version fields.
        /// </summary>
        public PackageData CreatePackageData(byte[] packageBytes)
        {
            return new PackageData(packageBytes, CreateManifest());
        }

        public override string ToString()
        {
            return $"ID: {ID}, Version: {Version}, ContentVersion: {ContentVersion}, DownloadUrl: {DownloadUrl}";
        }
    }

    /// <summary>
    /// With NonShared creation, each request to the container gets a new instance, and therefore
    /// its own lock and reporter.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class IntegrationsUpdateManager : ApplicationComponentBase
    {
        /// <summary>
        /// Held by both Start and CheckAndUpdatePluginsAsync, so a manual check waits until the
        /// startup update has finished, and the reverse.
        /// </summary>
        readonly AsyncLock mOperationsLock = new AsyncLock();

        private readonly IWebClient mWebClient;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IIntegrationPluginsService mIntegrationPluginsService;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly IEnumerable<IIntegrationPluginInstaller> mIntegrationPluginInstallers;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        /// <summary>
        /// The whole list is passed to the online repository action on every online update.
        /// </summary>
        private static readonly string[] PluginsManifestUrls = new string[]
        {
            @"https://drive.google.com/uc?export=download&id=PLACEHOLDER_FILE_ID",
        };

        [ImportingConstructor]
        public IntegrationsUpdateManager(
           IWebClient webClient,
           INotificationsQueue notificationsQueue,
           IPopupNotificationsQueue popupNotificationsQueue,
           IIntegrationPluginsService integrationPluginsService,
           IBackgroundProcessesManager backgroundProcessesManager,
           [ImportMany]IEnumerable<IIntegrationPluginInstaller> integrationPluginInstallers)
        {
            mWebClient = webClient;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mIntegrationPluginsService = integrationPluginsService;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mIntegrationPluginInstallers = integrationPluginInstallers;

            // The reporter starts with canStart false and no stop action. Its start action is
            // StartAsync, and its status is set to Running right away because Start begins update
            // work at once.
            var startupBehaviour = BackgroundProcessStartupType.Automatic;
            mBackgroundProcessReporter = new BackgroundProcessReporter(
                "Integration Updates Checker",
                "Performs checks for integration updates",
                startupBehaviour,
                canStart: false,
                canStop: false,
                startAction: StartAsync,
                stopAction: null);
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
        }

        public override AppComponentInitResult Initialize()
        {
            mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);
            return AppComponentInitResult.Keep;
        }

        /// <summary>
        /// Built-in versions are applied before the online repository. CanStart stays false for the
        /// whole run and is restored in the finally block, so the reporter can start again even if
        /// an update throws.
        /// </summary>
        public override async void Start()
        {
            using (var lockHandle = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                mBackgroundProcessReporter.CanStart = false;
                try
                {
                    await UpdateFromBuildInVersionsAsync().ConfigureAwait(false);

                    // Reports the repository phase to the background process before the online
                    // update begins.
                    mBackgroundProcessReporter.UpdatingIntegrationsFromRepository();
                    await UpdateFromOnlineRepositoryAsync().ConfigureAwait(false);
                }
                finally
                {
                    mBackgroundProcessReporter.CanStart = true;
                }
            }
        }

        /// <summary>
        /// Checks the online repository only, skipping built-in versions. It pushes a popup
        /// notification for the outcome and returns the result to the caller.
        /// </summary>
        internal async Task<UpdatePluginsResult> CheckAndUpdatePluginsAsync()
        {
            using (var lockHandle = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                mBackgroundProcessReporter.CanStart = false;
                try
                {
                    mBackgroundProcessReporter.CheckingForIntegrationUpates();
                    var updateResult = await UpdateFromOnlineRepositoryAsync().ConfigureAwait(false);
                    PushNotificationsForCheckOperation(updateResult);

                    return updateResult;
                }
                finally
                {
                    mBackgroundProcessReporter.CanStart = true;
                }
            }
        }
        
        /// <summary>
        /// Adapts the manual check to the reporter's start action. Because it takes the same lock,
        /// a start requested during Start waits its turn.
        /// </summary>
        private Task StartAsync()
        {
            return CheckAndUpdatePluginsAsync();
        }

        /// <summary>
        /// Sets the status to Running, runs the built-in versions action with the shared reporter,
        /// then lets ProcessResult set the final status.
        /// </summary>
        private async Task<UpdatePluginsResult> UpdateFromBuildInVersionsAsync()
        {
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;

            var updateFromBuildinVersionAction = new Connecter.Integration.IntegrationUpdates.UpdateIntegrationsFromBuildInVersionsAction(mIntegrationPluginInstallers, mBackgroundProcessReporter);
            var result = await updateFromBuildinVersionAction.ExecuteAsync().ConfigureAwait(false);

            ProcessResult(result);

            return result;
        }

        /// <summary>
        /// Follows the same pattern as the built-in update, but with the web client and the
        /// manifest URL list.
        /// </summary>
        private async Task<UpdatePluginsResult> UpdateFromOnlineRepositoryAsync()
        {
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
            var updateFromOnlineManifestAction = new Connecter.Integration.IntegrationUpdates.UpdateIntegrationsFromOnlineRepositoryAction(
               mWebClient,
               mIntegrationPluginInstallers,
               mBackgroundProcessReporter,
               PluginsManifestUrls);

            var result = await updateFromOnlineManifestAction.ExecuteAsync().ConfigureAwait(false);

            ProcessResult(result);

            return result;
        }

        /// <summary>
        /// Either failure flag gives Errored with a message; otherwise the status is Finished and
        /// the message is cleared. For example, a run where every plugin update failed shows
        /// "Updating plugins failed".
        /// </summary>
        private void ProcessResult(UpdatePluginsResult result)
        {
            if (result.HasFailed || result.HaveAllUpdatesFailed)
            {
                mBackgroundProcessReporter.Message = "Updating plugins failed";
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
            }
            else
            {
                mBackgroundProcessReporter.Message = string.Empty;
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
            }
        }

        /// <summary>
        /// Failure takes priority, then available updates with their count, then the up-to-date
        /// notice. A result that matches none of these pushes no notification.
        /// </summary>
        private void PushNotificationsForCheckOperation(UpdatePluginsResult result)
        {
            if (result.HasFailed || result.HaveAllUpdatesFailed)
            {
                mPopupNotificationsQueue.PushCheckingForPluginUpdatesFailed();
            }
            else
            {
                if (result.HasUpdates)
                {
                    mPopupNotificationsQueue.PushPluginUpdateAvailableNotification(result.UpdatesPluginsCount);
                }
                else if (result.AreAllPluginUpToDate)
                    mPopupNotificationsQueue.PushPluginsUpToDateNotification();
            }
        }
    }

    class IntegrationsUpdateManagerIntegrationPlugin : IntegrationPluginBase
    {
        /// <summary>
        /// Display name of the tool under which the manual update check is offered.
        /// </summary>
        private const string ToolName = "(INT) Check for Integration Updates";
        readonly IntegrationsUpdateManager mUpdateManager;

        public IntegrationsUpdateManagerIntegrationPlugin(
            IntegrationsUpdateManager updateManager) : base(ToolName, PluginAvailability.Enabled)
        {
            this.mUpdateManager = updateManager;
            // The handler is registered at construction, so hiding can happen at any time during
            // the plugin's life.
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            // Starts the check without waiting for it; notifications and status are handled inside
            // CheckAndUpdatePluginsAsync.
            mUpdateManager.CheckAndUpdatePluginsAsync();
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            // Nothing in this class sets Availability back to Enabled, so the tool stays
            // unavailable after this message.
            Availability = PluginAvailability.NotAvailable;
        }
    }
}
