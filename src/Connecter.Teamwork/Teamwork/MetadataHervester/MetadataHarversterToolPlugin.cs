/*
 * Runs an internal metadata harvester as a tool plugin and as a background process, and serves
 * cached thumbnails through IRemoteItemsCache. Initialize acts only in a Teamwork workspace. There
 * it registers the background process and starts a background replay that pages stored asset
 * metadata through every IAssetMetadataProcessor. StartAsync builds and runs a
 * HarvestMetadataAction, and StopAsync cancels it through the shared CancellationTokenSource.
 * mLock makes the replay and a harvest run one at a time. mIsRunning lets Run refuse a second
 * start.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Connecter;
    using Connecter.Extensibility;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.Items;
    using Connecter.Services;
    using Connecter.Teamwork;
    using Connecter.Threading;
    using sybelio.IO;

    internal class MetadataHarversterToolPlugin : ToolPluginBase, IRemoteItemsCache
    {
        /// <summary>
        /// Page size for reading stored metadata in LoadMetadata: each call to
        /// GetAssetMetadataAsync asks for up to 1000 records.
        /// </summary>
        private const int BatchCount = 1000;

        /// <summary>
        /// Held for the whole of the metadata replay and for the whole harvest run, so a harvest
        /// started during the replay waits until the replay has finished. StopAsync does not take
        /// it.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IMaxFilesManager mMaxFilesManager;
        private readonly IMatFilesManager mMatFilesManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IVideoFilesManager mVideoFilesManager;
        private readonly IAudioFilesManager mAudioFilesManager;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IAssetMetadataStorage mAssetMetadataStorage;
        private readonly IRevitFilesReader mRevitFilesReader;
        private readonly IRevitFamiliesManager mRevitFamiliesManager;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly IEnumerable<IAssetMetadataProcessor> mProcessors;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IUAssetsPackagesService mUAssetsPackagesService;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IConnecterAppApi mConnecterAppApi;
        private readonly IC4dFilesManager mC4DFilesManager;

        /// <summary>
        /// Set to a DummyPreviewsStorage in the constructor. GetThumbnailAsync reads through it,
        /// and each HarvestMetadataAction is given it.
        /// </summary>
        private IPreviewsStorage mPreviewsStorage;
        /// <summary>
        /// Exists only while a harvest runs: StartAsync creates it, and either StopAsync or
        /// StartAsync's finally block disposes it and sets it back to null.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        /// <summary>
        /// Volatile because StartAsync writes it on a pool thread inside the lock, while Run reads
        /// it on the caller's thread without the lock.
        /// </summary>
        private volatile bool mIsRunning;

        [ImportingConstructor]
        public MetadataHarversterToolPlugin(
            IFileSystem fileSystem,
            ISettingsDialog settingsDialog,
            ISettingsManager settingsManager,
            IItemTypeSystem itemTypeSystem,
            IMaxFilesManager maxFilesManager,
            IMatFilesManager matFilesManager,
            IMaxAssetsManager maxAssetsManager,
            IVideoFilesManager videoFilesManager,
            IAudioFilesManager audioFilesManager,
            IImageFilesManager imageFilesManager,
            IAssetMetadataStorage assetMetadataStorage,
            IRevitFilesReader revitFilesReader,
            IRevitFamiliesManager revitFamiliesManager,
            IRootRepositoriesContainer rootRepositoriesContainer,
            ITeamworkModuleState teamworkModuleState,
            IBackgroundProcessesManager backgroundProcessesManager,
            IPopupNotificationsQueue popupNotificationsQueue,
            IUAssetsPackagesService uAssetsPackagesService,
            IPreviewsGenerator previewsGenerator,
            IConnecterAppApi connecterAppApi,
            IC4dFilesManager c4DFilesManager,
            [ImportMany] IEnumerable<IAssetMetadataProcessor> processors)
            : base("(INT) Metadata Harvester", PluginAvailability.Enabled, double.MaxValue)
        {
            this.mFileSystem = fileSystem;
            this.mSettingsDialog = settingsDialog;
            this.mSettingsManager = settingsManager;
            this.mItemTypeSystem = itemTypeSystem;
            this.mMaxFilesManager = maxFilesManager;
            this.mMatFilesManager = matFilesManager;
            this.mMaxAssetsManager = maxAssetsManager;
            this.mVideoFilesManager = videoFilesManager;
            this.mAudioFilesManager = audioFilesManager;
            this.mImageFilesManager = imageFilesManager;
            this.mAssetMetadataStorage = assetMetadataStorage;
            this.mRevitFilesReader = revitFilesReader;
            this.mRevitFamiliesManager = revitFamiliesManager;
            this.mRootRepositoriesContainer = rootRepositoriesContainer;
            this.mTeamworkModuleState = teamworkModuleState;
            this.mBackgroundProcessesManager = backgroundProcessesManager;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mUAssetsPackagesService = uAssetsPackagesService;
            this.mPreviewsGenerator = previewsGenerator;
            this.mConnecterAppApi = connecterAppApi;
            this.mC4DFilesManager = c4DFilesManager;

            this.mProcessors = processors;
            this.mPreviewsStorage = new DummyPreviewsStorage();

            // The reporter is handed StartAsync and StopAsync as callbacks, so the background
            // processes manager can start and stop harvests as well as Run.
            this.mBackgroundProcessReporter = new BackgroundProcessReporter(
                "(INT) Metadata Harvester",
                "Harvests metadata for assets",
                BackgroundProcessStartupType.Automatic,
                true,
                false,
                false, 
                20,
                this.StartAsync,
                this.StopAsync);
        }

        /// <summary>
        /// Computed on every read from InternalFeaturesState, so the plugin is offered only while
        /// internal features are enabled; the setter ignores assigned values.
        /// </summary>
        public override PluginAvailability Availability
        {
            get
            {
                if (!InternalFeaturesState.AreInternalFeaturesEnabled)
                {
                    return PluginAvailability.NotAvailable;
                }

                return PluginAvailability.Enabled;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// A null active workspace, or a non-Teamwork one, gives Discard. Otherwise the process is
        /// registered and both LoadMetadata and CreatePreviewsStorage are started without being
        /// awaited, so Initialize returns Keep before either finishes.
        /// </summary>
        public override PluginInitResult Initialize()
        {
            if (this.mTeamworkModuleState.ActiveWorkspace != null && this.mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork)
            {
                this.mBackgroundProcessesManager.RegisterProcess(this.mBackgroundProcessReporter);
                this.LoadMetadata();
                this.CreatePreviewsStorage();
                return PluginInitResult.Keep;
            }
            else
            {
                return PluginInitResult.Discard;
            }
        }

        /// <summary>
        /// StartAsync is not awaited here, so Run returns as soon as the harvest is under way;
        /// errors from it do not reach the caller.
        /// </summary>
        public override void Run()
        {
            if (this.mIsRunning)
            {
                this.mPopupNotificationsQueue.PushErrorNotification("Harvester is already running");
            }
            else
            {
                this.StartAsync();
            }
        }

        /// <summary>
        /// Turns the path into the stored thumbnail location, converts that to a file name with
        /// ToFileName, and loads the image from the previews storage.
        /// </summary>
        async Task<BitmapSource> IRemoteItemsCache.GetThumbnailAsync(FilePath filePath)
        {
            try
            {
                var hash = await this.mAssetMetadataStorage.GetThumbnailLocationAsync(filePath).ConfigureAwait(false);
                var fileName = hash.ToFileName();
                return await this.mPreviewsStorage.GetThumbnailAsync(fileName).ConfigureAwait(false);
            }
            catch(Exception e)
            {
                // An error occurred trying to get thumbnail from the cache. Return null to try and generate the thumbnail.
                return null;
            }
        }

        /// <summary>
        /// Runs on the thread pool and returns at once. Nothing happens unless the storage reports
        /// stored metadata. Each processor receives StartProcessingAsync, then every batch in ID
        /// order, then EndProcessingAsync. Each call is wrapped on its own, so one failing
        /// processor does not stop the others or the remaining batches.
        /// </summary>
        private void LoadMetadata()
        {
            Task.Run(async () => 
            {
                using (await this.mLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    if (!await this.mAssetMetadataStorage.HasStoredMetadataAsync().ConfigureAwait(false))
                    {
                        return;
                    }

                    try
                    {
                        foreach (var processor in this.mProcessors)
                        {
                            try
                            {
                                await processor.StartProcessingAsync().ConfigureAwait(false);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Paging is keyed on record ID rather than on an offset.
                        long startID = 0;

                        while (true)
                        {
                            // An empty batch is the only way out of the loop, so paging stops once
                            // the storage returns nothing from startID onward.
                            var metadataForFiles = await this.mAssetMetadataStorage.GetAssetMetadataAsync(startID, BatchCount).ConfigureAwait(false);

                            if (!metadataForFiles.Any())
                            {
                                break;
                            }

                            // The whole batch goes to each processor in turn, in the order the
                            // processors were imported.
                            foreach (var processor in this.mProcessors)
                            {
                                try
                                {
                                    await processor.ProcessAsync(metadataForFiles).ConfigureAwait(false);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // The next page starts just past the highest ID seen. For example, a
                            // batch whose IDs run from 1 to 1000 sets startID to 1001 for the next
                            // request. A batch with IDs 5, 9 and 12 sets it to 13.
                            startID = metadataForFiles.Max(e => e.ID) + 1;
                        }

                        // Reached only after the empty batch ends the loop. An exception that
                        // escapes the loop itself goes to the outer catch, and the processors then
                        // get no EndProcessingAsync.
                        foreach (var processor in this.mProcessors)
                        {
                            try
                            {
                                await processor.EndProcessingAsync().ConfigureAwait(false);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Declared async void, so Initialize cannot await it, and a failure inside it is not
        /// returned to Initialize. The version-control result is awaited but not used.
        /// </summary>
        private async void CreatePreviewsStorage()
        {
            await this.mAssetMetadataStorage.GetRepositoryVersionControlAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits on mLock first, so a harvest requested during the metadata replay begins only
        /// after the replay ends.
        /// </summary>
        private async Task StartAsync()
        {
            using (await this.mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    this.mIsRunning = true;
                    // A new token source for each run; its token is the only link StopAsync has to
                    // the running action.
                    this.mCancellationTokenSource = new CancellationTokenSource();
                    var harverstAction = new HarvestMetadataAction(
                        this.mFileSystem,
                        this.mSettingsDialog,
                        this.mSettingsManager,
                        this.mItemTypeSystem,
                        this.mMaxFilesManager,
                        this.mMatFilesManager,
                        this.mMaxAssetsManager,
                        this.mVideoFilesManager,
                        this.mAudioFilesManager,
                        this.mImageFilesManager,
                        this.mAssetMetadataStorage,
                        this.mRevitFilesReader,
                        this.mRevitFamiliesManager,
                        this.mUAssetsPackagesService,
                        this.mRootRepositoriesContainer,
                        this.mPreviewsGenerator,
                        this.mPreviewsStorage,
                        this.mC4DFilesManager,
                        this.mBackgroundProcessReporter,
                        this.mProcessors,
                        this.mCancellationTokenSource.Token);

                    // While the action runs, the reporter offers Stop instead of Start.
                    this.mBackgroundProcessReporter.CanStart = false;

                    this.mBackgroundProcessReporter.CanStop = true;

                    await harverstAction.ExecuteAsync().ConfigureAwait(false);
                }
                finally
                {
                    // These run whether the harvest completes, throws or is cancelled, so Start is
                    // offered again and Run accepts a new start.
                    this.mBackgroundProcessReporter.CanStart = true;
                    this.mBackgroundProcessReporter.CanStop = false;

                    this.mIsRunning = false;

                    // StopAsync may already have disposed and cleared the source, so it is
                    // disposed here only if it is still set.
                    if (this.mCancellationTokenSource != null)
                    {
                        this.mCancellationTokenSource.Dispose();
                        this.mCancellationTokenSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Does not take mLock: StartAsync holds that lock until the harvest ends, so waiting on it
        /// would delay cancellation until after the run. With no source, which means no run in
        /// progress, nothing happens. Otherwise the status becomes Stopping and Stop is disabled,
        /// then the token is cancelled. The method contains no awaits and completes synchronously.
        /// </summary>
        private async Task StopAsync()
        {
            if (this.mCancellationTokenSource != null)
            {
                this.mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopping;
                this.mBackgroundProcessReporter.CanStop = false;
                this.mCancellationTokenSource.Cancel();
                this.mCancellationTokenSource.Dispose();
                this.mCancellationTokenSource = null;
            }
        }
    }
}
