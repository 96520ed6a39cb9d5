/*
 * Coordinates web catalog synchronization for a hosted teamwork workspace. Initialize builds the
 * database-backed progress storage, the locker, this instance's syncer identity and the execution
 * checker, and it subscribes to the catalogued-data-loaded event. When that event fires,
 * StartDispatchingAsync asks the web catalog service whether the workspace has an active catalog,
 * retrying on errors. If it does, it builds the previews storage for the configured data store and
 * resumes the step recorded in the stored progress. StartSyncingFromThisInstanceAsync makes this
 * machine the dedicated syncer, creates the progress document under the locker if there is none,
 * and drives the current step until it reports Started or Stopped. CurrentStep and WebCatalogGuid
 * are shared across these paths, and mOperationsLock serializes the dispatch and sync-start paths.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using Connecter.Extensibility;
    using Connecter.Model;
    using Connecter.Teamwork.DataAccess;
    using sybelio;
    using sybelio.IO;
    using sybelio.Diagnostics;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.Threading;
    using Connecter.Components.WebCatalogsEventsDispatcher;
    using Connecter.Services;

    /// <summary>
    /// It dispatches events(syncs) within application instance.
    ///  - Checks if Webcatalog if active for current workspace
    ///  - Creates appropriate PreviewsStorage from workspaceDataStore info 
    ///  - Loads shared steps and initializes all status from WebCatalogSyncProgress document
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class WebCatalogsEventDispatcher : ApplicationComponentBase
    {   
        /// <summary>
        /// Serializes StartDispatchingAsync and StartSyncingFromThisInstanceAsync within this
        /// process, so they do not both create or replace CurrentStep at once. The Locker property
        /// is a separate lock, built from the workspace connection factory.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        /// <summary>
        /// Total number of attempts StartDispatchingAsync makes. With the 20-second interval there
        /// are 14 waits between 15 attempts, so up to 280 seconds of delay pass before the error is
        /// reported.
        /// </summary>
        private const int StartDispatchingRetriesCount = 15;
        private const int StartDispatchRetryIntervalInSeconds = 20;        
        private readonly WebCatalogsBackgroundProgress mBackgroundProcess;

        private readonly IHostedWorkspaceDbConnectionFactory mConnectionFactory;
        private readonly IHostedTeamworkSharedSettingsProviderFactory mHostedTeamworkSharedSettingsProviderFactory;
        private readonly WebCatalogsSyncProgressProvider mWebCatalogsSyncProgressProvider;

        /// <summary>
        /// Token of mInitializationTokenSource. ReleaseResources cancels it, which aborts waits on
        /// mOperationsLock in StartSyncingFromThisInstanceAsync and on Locker in
        /// GetOrInitializeDispatchProcessAsync.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mInitializationTokenSource;


        /// <summary>
        /// The step currently being driven, created from a StepType. It is null until dispatching
        /// or syncing starts, after ResetSynchronization, or when CreateStep returns null.
        /// </summary>
        internal IStep CurrentStep { get; private set; }

        public ILocker Locker { get; private set; }

        public IFileSystem FileSystem { get; private set; }

        public IItemsManager ItemsManager { get; private set; }

        public IItemTypeSystem TypeSystem { get; private set; }

        public IMessageDialog MessageDialog { get; private set; }                

        public IWebCatalogsApi WebCatalogsApi { get; private set; }

        public IProgressStorage ProgressStorage { get; private set; }

        public IConnecterAppApi ConnecterAppApi { get; private set; }

        public IRootTagsContainer RootTagsContainer { get; private set; }

        public IPreviewsStorage PreviewsStorage { get; private set; }

        public IItemPreviewsManager ItemPreviewsManager { get; private set; }

        public ITeamworkModuleState TeamworkModuleState { get; private set; }

        public WebCatalogsBackgroundProgress BackgroundProcessReporter { get { return this.mBackgroundProcess; } }

        public IDedicatedSyncerStorage DedicatedSyncerStorage { get; private set; }

        public ICataloguedItemsContainer CataloguedItemsContainer { get; private set; }

        public IWorkspaceServiceProvider WorkspaceServiceProvider { get; private set; }

        public IHostedTeamworkWorkspaceManager HostedTeamworkWorkspaceManager { get; private set; }

        public PreviewMetadataGenerator PreviewMetadataGenerator { get; private set; }

        public ExecutionChecker ExecutionChecker { get; private set; }
        
        public IBackgroundProcessesManager BackgroundProcessManager { get; private set; }

        /// <summary>
        /// Stays empty until TryGetWebCatalogGuidForActiveWorkspaceAsync finds catalog details.
        /// StartDispatchingAsync skips all its work once this is non-empty, so the dispatch setup
        /// succeeds at most once per component.
        /// </summary>
        public Guid WebCatalogGuid { get; private set; }

        /// <summary>
        /// This webcatalog's implementation details. 
        /// </summary>
        public WebCatalogDetails WebCatalogDetails { get; private set; }  

        /// <summary>
        /// Built in Initialize from GetCurrentSyncerID, the active user's name and the machine
        /// name. It is passed to the execution checker, the sync progress provider and new progress
        /// documents, so it must exist before dispatching starts.
        /// </summary>
        public SyncerInfo ThisInstanceSyncerInfo { get; private set; }


        [ImportingConstructor]
        public WebCatalogsEventDispatcher(
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IItemTypeSystem typeSystem,
            IMessageDialog messageDialog,            
            IWebCatalogsApi webCatalogsApi,
            IRootTagsContainer tagsContainer,            
            IConnecterAppApi connecterAppApi,
            IItemPreviewsManager itemPreviewsManager,
            ITeamworkModuleState teamworkModuleState,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IWorkspaceServiceProvider workspaceServiceProvider,
            IBackgroundProcessesManager backgroundProcessManager,
            IHostedWorkspaceDbConnectionFactory connectionFactory,
            IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager,
            IHostedTeamworkSharedSettingsProviderFactory workspaceSharedSettingsProviderFactory,
            WebCatalogsSyncProgressProvider webCatalogsSyncProgressProvider)
        {
            this.FileSystem = fileSystem;
            this.TypeSystem = typeSystem;
            this.ItemsManager = itemsManager;
            this.MessageDialog = messageDialog;            
            this.WebCatalogsApi = webCatalogsApi; 
            this.RootTagsContainer = tagsContainer;            
            this.ConnecterAppApi = connecterAppApi;
            this.mConnectionFactory = connectionFactory;
            this.ItemPreviewsManager = itemPreviewsManager;
            this.TeamworkModuleState = teamworkModuleState;
            this.CataloguedItemsContainer = cataloguedItemsContainer;
            this.WorkspaceServiceProvider = workspaceServiceProvider;
            this.BackgroundProcessManager = backgroundProcessManager;
            this.HostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            this.mHostedTeamworkSharedSettingsProviderFactory = workspaceSharedSettingsProviderFactory;
            // Created here from the injected file system and previews manager, instead of being
            // imported.
            this.PreviewMetadataGenerator = new PreviewMetadataGenerator(fileSystem, itemPreviewsManager);
            this.mWebCatalogsSyncProgressProvider = webCatalogsSyncProgressProvider;
            // The background progress receives this dispatcher. It is registered with the
            // background process manager only in Initialize, and only for hosted workspaces.
            this.mBackgroundProcess = new WebCatalogsBackgroundProgress(this);

            mInitializationTokenSource = new CancellationTokenSource();
            mCancellation = mInitializationTokenSource.Token;            
        }


        /// <summary>
        /// Returns Discard when the active workspace is not a hosted teamwork workspace, after
        /// telling the sync progress provider the component is unsupported. Otherwise it sets up
        /// storage, locking and identity and returns Keep. ProgressStorage, DedicatedSyncerStorage,
        /// Locker and ThisInstanceSyncerInfo are assigned only on this path.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            var activeWorkspace = this.TeamworkModuleState.ActiveWorkspace as IHostedTeamworkWorkspace;

            if (activeWorkspace == null)
            {
                this.mWebCatalogsSyncProgressProvider.ComponentNotSupported();

                return AppComponentInitResult.Discard;
            }

            this.BackgroundProcessManager.RegisterProcess(this.mBackgroundProcess);

            // One ToDBProgressStorage instance serves as both ProgressStorage and
            // DedicatedSyncerStorage. Progress and the dedicated syncer record therefore share the
            // same workspace-backed store.
            var progressStorage = new ToDBProgressStorage(activeWorkspace, mHostedTeamworkSharedSettingsProviderFactory);

            this.ProgressStorage = progressStorage;
            this.DedicatedSyncerStorage = progressStorage;
                        
            this.Locker = new Locker(this.TeamworkModuleState.ApplicationGUID, this.mConnectionFactory, activeWorkspace);

            // Dispatching does not start during Initialize. It starts when catalogued data has
            // fully loaded, and the handler runs on the UI thread.
            MessageBus.RegisterEventHandler<CataloguedDataFullyLoadedDomainEvent>(this.OnCataloguedDataFullyLoadedDomainEventHandler, EventRegistrationOptions.ExecuteOnUIThread);

            this.mWebCatalogsSyncProgressProvider.Initialize(this);

            this.ThisInstanceSyncerInfo = new SyncerInfo(
                this.GetCurrentSyncerID(),
                ((IHostedTeamworkWorkspaceUser)this.TeamworkModuleState.ActiveUser).Name,
                Environment.MachineName);

            // Must follow both the storage assignment and ThisInstanceSyncerInfo, because the
            // checker is built from both.
            this.ExecutionChecker = new ExecutionChecker(DedicatedSyncerStorage, ThisInstanceSyncerInfo);
            
            return AppComponentInitResult.Keep;
        }


        /// <summary>
        /// Sets the background process to Finished as its idle state. Real status is set later by
        /// dispatching or syncing.
        /// </summary>
        public override void Start()
        {            
            this.mBackgroundProcess.Status = BackgroundProcessStatus.Finished;
        }
        

        /// <summary>
        /// Cancels the shared token first so pending lock waits end, then stops the current step
        /// and releases all locks held by Locker. Any exception in this sequence is logged rather
        /// than rethrown.
        /// </summary>
        public override void ReleaseResources()
        {
            try
            {
                mInitializationTokenSource.Cancel();

                if(this.CurrentStep != null)
                    this.CurrentStep.Stop();

                this.Locker.ReleaseAllLocks();
            }
            catch (Exception processException)
            {
                sybelio.Diagnostics.Log.Error(processException, "Error while releaseing lock");
            }
        }


        /// <summary>
        /// Runs the full dispatch start-up, including retries, and returns the task for the caller
        /// to await.
        /// </summary>
        internal Task CheckIfWebCatalogIsActiveAsync()
        {
            return StartDispatchingAsync();            
        }

        
        /// <summary>
        /// Replaces CurrentStep with a new step of the given type without stopping the previous
        /// one. When CreateStep returns null, CurrentStep becomes null and nothing proceeds.
        /// Otherwise the step runs its switch-in work before Proceed is called.
        /// </summary>
        internal async Task SwitchToStepByTypeAsync(StepType stepType)
        {            
            this.CurrentStep = stepType.CreateStep(this);

            if (this.CurrentStep != null)
            {
                await this.CurrentStep.OnSwitchedToAsync().ConfigureAwait(false);

                this.CurrentStep.Proceed();                
            }
        }


        /// <summary>
        /// Claims this machine as the dedicated syncer, then makes sure a step exists. The task
        /// completes only when that step reports Started or Stopped, or the lock wait is cancelled.
        /// </summary>
        internal async Task StartSyncingFromThisInstanceAsync()
        {
            using (var locker = await this.mOperationsLock.AcquireLockAsync(this.mCancellation).ConfigureAwait(false))
            {
                await this.DedicatedSyncerStorage.SetDedicatedSyncerAsync(
                    new DedicatedSyncerInfo(this.GetCurrentSyncerID())).ConfigureAwait(false);

                // Without a current step, the step is taken from the stored progress, creating the
                // document if needed. OnSwitchedToAsync runs only when the document was just
                // created here. A resumed step from an existing document skips it.
                if (this.CurrentStep == null)
                {
                    //Intial behavior :  different implementation for completely synced or half way syncing
                    var synchInitResult = await this.GetOrInitializeDispatchProcessAsync().ConfigureAwait(false);

                    this.CurrentStep = synchInitResult.SyncProgress.CurrentStepType.CreateStep(this);                    
                    
                    if (!synchInitResult.IsAlreadyInitialized)
                    {
                        //it has been just a lock scenario 
                        await this.CurrentStep.OnSwitchedToAsync().ConfigureAwait(false); 
                    }

                    this.mBackgroundProcess.ClearErrors();
                    this.mBackgroundProcess.Message = "Synchronizing...";
                    this.mBackgroundProcess.Status = BackgroundProcessStatus.Running;                    
                }
                else
                {
                    //Normally, it means that this instance is the syncer. yet former syncer might be dead, 
                    //so this instance is now the dedicated syncer, therefore that switch to the right step (current minimum step) and process it
                    this.CurrentStep.Stop();
                }

                //Overall synchronization
                var cancellationTokenSource = new TaskCompletionSource<bool>();

                // Completes the wait below on the first transition to Started or Stopped. Other
                // statuses leave the task pending.
                OldNewValueEventHandler<StepStatus> onCurrentStepStatusChanged = (s, e) =>
                {
                    if (e.NewValue == StepStatus.Started || e.NewValue == StepStatus.Stopped)
                    {
                        cancellationTokenSource.SetResult(true);
                    }
                };

                // The handler is attached before Proceed so a status change raised synchronously
                // by Proceed is not missed. The finally block detaches it even if Proceed throws.
                this.CurrentStep.StatusChanged += onCurrentStepStatusChanged;

                try
                {
                    //Ok. start processing
                    this.CurrentStep.Proceed();

                    await cancellationTokenSource.Task.ConfigureAwait(false);
                }
                finally
                {
                    this.CurrentStep.StatusChanged -= onCurrentStepStatusChanged;
                }
            }
        }


        /// <summary>
        /// An async void method: callers cannot await it, and its failures are only logged on a
        /// thread-pool task. It stops and drops the current step, clears stored progress and the
        /// dedicated syncer, and marks the background process Stopped. Syncing does not restart
        /// until a start method is called again.
        /// </summary>
        internal async void ResetSynchronization()
        {
            try
            {
                //This will just clear progress. for  execution clearance, developer must start dispatch process by hand
                if (this.CurrentStep != null)
                {
                    this.CurrentStep.Stop();
                    this.CurrentStep = null;
                }
                
                await this.ProgressStorage.ClearProgressAsync().ConfigureAwait(false);                
                await this.DedicatedSyncerStorage.ClearSyncerAsync().ConfigureAwait(false);

                this.mBackgroundProcess.Status = BackgroundProcessStatus.Stopped;
            }
            catch (Exception syncException)
            {                
                Task.Run(() =>
                {
                    sybelio.Diagnostics.Log.Error(syncException, "error while resetting synchronization");
                });
            }
        }


        /// <summary>
        /// The syncer ID is the machine name, so the same value is written as the dedicated syncer
        /// and used in ThisInstanceSyncerInfo.
        /// </summary>
        private string GetCurrentSyncerID()
        {
            return Environment.MachineName;
        }


        /// <summary>
        /// Acquires mOperationsLock without the cancellation token, so this wait is not ended by
        /// ReleaseResources. Each attempt either finishes and returns, or returns on cancellation.
        /// Any other exception leads to a delay and another attempt, and the last attempt reports
        /// the error instead.
        /// </summary>
        private async Task StartDispatchingAsync()
        {            
            using (var __ = await this.mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // A found catalog GUID means dispatching was already set up, so repeated loaded
                // events do nothing. An inactive result leaves the GUID empty, and later events
                // check again.
                if (this.WebCatalogGuid.IsNullOrEmpty())
                {
                    //start webcatalog
                    for (int index = 0; index < StartDispatchingRetriesCount; index++)
                    {
                        Exception touchProcessError = null;

                        try
                        {
                            await this.TryGetWebCatalogGuidForActiveWorkspaceAsync().ConfigureAwait(false);                                                                                                

                            if (!this.WebCatalogGuid.IsNullOrEmpty())
                            {
                                //must have been synced for at least one time.. these will be outside of progress                                  
                                await this.InitializePreviewsStorageAsync().ConfigureAwait(false);
                                
                                // A null progress means no sync has ever been started. In that
                                // case no step is created, and only storage-based reporting is
                                // turned on.
                                var syncProgress = await this.ProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);

                                if (syncProgress != null)
                                {
                                    // Backfills the catalog GUID into a progress document that
                                    // lacks one, and saves it before the step resumes.
                                    if (syncProgress.WebCatalogGuid.IsNullOrEmpty())
                                    {
                                        syncProgress.WebCatalogGuid = this.WebCatalogGuid;
                                        await this.ProgressStorage.SaveSyncProgressAsync(syncProgress).ConfigureAwait(false);
                                    }

                                    this.mBackgroundProcess.ClearErrors();
                                    this.mBackgroundProcess.Message = "Synchronizing...";
                                    this.mBackgroundProcess.Status = BackgroundProcessStatus.Running;


                                    // Resumes the step recorded in storage. Unlike
                                    // SwitchToStepByTypeAsync, OnSwitchedToAsync is not called
                                    // here, because the step was already switched to when it was
                                    // recorded.
                                    this.CurrentStep = syncProgress.CurrentStepType.CreateStep(this);
                                    this.CurrentStep.Proceed();
                                }                                
                                // else it is not synced at all... later in progress, after clicking sync, it will start creatign required info
                                
                                this.mBackgroundProcess.AutoreportFromStorage(this.ProgressStorage);
                            }
                            else
                            {
                                this.mBackgroundProcess.ClearErrors();
                                this.mBackgroundProcess.Message = "WebCatalog is not actived for this workspace";
                                this.mBackgroundProcess.Status = BackgroundProcessStatus.Finished;
                            }

                            // Reached after both the active and the inactive outcome, so neither
                            // result is retried.
                            return;
                        }                        
                        catch(OperationCanceledException)
                        {
                            // Cancellation ends the loop at once with no error status and no
                            // further attempts.
                            return;
                        }
                        catch (Exception ex)
                        {
                            touchProcessError = ex;
                        }

                        if (touchProcessError != null)
                        {
                            // Index 14 is the fifteenth attempt. Only then is the error logged and
                            // the background process marked Errored. Earlier failures just wait 20
                            // seconds.
                            if (index == StartDispatchingRetriesCount - 1)
                            {
                                Log.Error(touchProcessError, "Error while starting dispatch process");
                                this.mBackgroundProcess.Status = BackgroundProcessStatus.Errored;
                                this.mBackgroundProcess.AddError("Error while starting");
                            }
                            else
                            {
                                await Task.Delay(TimeSpan.FromSeconds(StartDispatchRetryIntervalInSeconds)).ConfigureAwait(false); //wait some time before retry
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the previews storage once. It stays null when the workspace has no data store
        /// info or the store type matches no case, and the next call then queries the store again.
        /// </summary>
        private async Task InitializePreviewsStorageAsync()
        {            
            if (this.PreviewsStorage == null)
            {
                // get it according to webcatalog's activation storage provider
                var workspaceStorageInfo = await this.ConnecterAppApi.GetWebCatalogDataStoreAsync(
                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace).ConfigureAwait(false);
                
                if (workspaceStorageInfo != null)
                {
                    IStorageProvider storageProvider = null;
                    // Dropbox and OneDrive pass the access token. Each other provider receives its
                    // own provider-specific data object from the store info.
                    switch (workspaceStorageInfo.Type)
                    {
                        case WorkspaceDataStoreType.Dropbox:
                            storageProvider = 
                                new DropboxStorage.DropboxStorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.AccessToken);
                            break;

                        case WorkspaceDataStoreType.OneDrive:
                            storageProvider =
                                new OneDrive.OneDriveStorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.AccessToken);
                            break;

                        case WorkspaceDataStoreType.GoogleDrive:
                            storageProvider =
                                new GoogleDrive.GoogleDriveStorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.GoogleDriveStorgeData);
                            break;

                        case WorkspaceDataStoreType.AzureBlobStore:
                            storageProvider =
                                new AzureBlobStorage.AzureBlobStorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.AzureBlobStorageData);
                            break;

                        case WorkspaceDataStoreType.GoogleObjectStore:
                            storageProvider =
                                new GoogleObjectStorage.GoogleObjectStorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.GoogleObjectStorageData);
                            break;

                        case WorkspaceDataStoreType.AmazonS3:
                            storageProvider =
                                new AmazonS3.AmazonS3StorageProvider(
                                    ConnecterAppApi,
                                    (IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace,
                                    workspaceStorageInfo.AWSStorageData);
                            break;
                    }
                    if (storageProvider != null)
                    {
                        // Every provider is wrapped with the default preview upload size
                        // specification.
                        this.PreviewsStorage = new PreviewsStorage(storageProvider, PreviewImageUploadSizeSpecification.Default);
                    }
                }
            }
        }


        /// <summary>
        /// This guid must be idenpendent from active workspace config. It must be gathered from WebCatalog service
        /// </summary>
        private async Task TryGetWebCatalogGuidForActiveWorkspaceAsync()
        {
            // Asks the web catalog service by the workspace GUID, so the catalog identity comes
            // from the service, not from local workspace settings. A null result means the catalog
            // is not active.
            this.WebCatalogDetails = await this.WebCatalogsApi.GetWebCatalogDetailsForWorkspaceAsync(
                ((IHostedTeamworkWorkspace)this.TeamworkModuleState.ActiveWorkspace).Guid).ConfigureAwait(false);

            var isActive = this.WebCatalogDetails != null;

            if(isActive)
            {
                this.WebCatalogGuid = this.WebCatalogDetails.Guid.ToGuid();
                // Passes ThisInstanceSyncerInfo, which Initialize assigns before dispatching can
                // run.
                this.mWebCatalogsSyncProgressProvider.WebCatalogIsActive(this.WebCatalogDetails, this.ThisInstanceSyncerInfo);
            }
            else
            {
                this.mWebCatalogsSyncProgressProvider.WebCatalogIsNotActive();
            }

            // The availability event is published in both cases and is not awaited.
            MessageBus.PublishEventAsync(new WebCatalogsAvailabilityChecked(isActive));
        }


        /// <summary>
        /// Either initializes progress document, then it will lock automatically. Otherwise (if doc is there), it will try to lock the doc
        /// </summary>
        private async Task<InitializeDispatchProgressResult> GetOrInitializeDispatchProcessAsync()
        {
            // Checks for progress without the lock first, so the common case of an existing
            // document avoids taking Locker.
            bool isAlreadyInitialized = false;

            var syncProgress = await this.ProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);

            if (syncProgress != null)
            {
                isAlreadyInitialized = true;
            }
            else
            {
                // Waits on Locker with the shared cancellation token, then reads the progress
                // again. If another holder created the document while this one waited, it is used
                // as existing and no second document is written.
                using (var locker = await this.Locker.AcquireLockAsync(this.mCancellation).ConfigureAwait(false))
                {
                    syncProgress = await this.ProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);

                    if (syncProgress != null)
                    {
                        // in case of now it is parallel to the code above
                        isAlreadyInitialized = true;
                    }
                    else
                    {
                        // The workspace's last event ID is recorded in the new progress document
                        // together with the first step type and this instance's syncer info.
                        long lastEventId = await this.GetLastEventIdFromWorkspaceAsync().ConfigureAwait(false);

                        syncProgress = WebCatalogSyncProgress.Create(
                            this.WebCatalogGuid,
                            StepType.GetFirstStep(),
                            this.ThisInstanceSyncerInfo,
                            lastEventId,
                            true);

                        syncProgress.OperationInfo = new OperationInfo("Now syncing updated metadata");

                        await this.ProgressStorage.SaveSyncProgressAsync(syncProgress).ConfigureAwait(false);
                    }
                }
            }

            // IsAlreadyInitialized is true whenever the document was found, either before or
            // inside the lock. It is false only when this call created and saved it.
            return new InitializeDispatchProgressResult(isAlreadyInitialized, syncProgress);
        }


        private Task<long> GetLastEventIdFromWorkspaceAsync()
        {
            // Reads the last event ID through a workspace query, using the read-only workspace
            // events data provider.
            return this.WorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                var changelogDP = ctx.GetDataProvider<IReadOnlyWorkspaceEventsDataProvider>();

                return changelogDP.GetLastEventID();
            });
        }


        /// <summary>
        /// Starts dispatching without awaiting the returned task, so the UI-thread handler returns
        /// at once, and failures of that task are not observed here.
        /// </summary>
        private void OnCataloguedDataFullyLoadedDomainEventHandler(CataloguedDataFullyLoadedDomainEvent evnt)
        {
            this.StartDispatchingAsync();
        }
    }
}
