/*
 * Shared service that reports web catalog sync state and forwards requests to start syncing to the
 * dispatcher. The dispatcher first calls Initialize, which sets the state to Initializing and
 * hands over its progress and dedicated-syncer storages. It then moves ServiceState on through
 * WebCatalogIsActive, WebCatalogIsNotActive or ComponentNotSupported. GetProgressAsync reads the
 * stored progress and dedicated syncer, and compares the last processed workspace event with the
 * newest one to decide whether changes are pending.
 */
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Teamwork.DataAccess;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Both exports use the Shared policy, so the same instance answers for the concrete type and
    /// for IWebCatalogsService.
    /// </summary>
    [Export(typeof(WebCatalogsSyncProgressProvider))]
    [Export(typeof(IWebCatalogsService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class WebCatalogsSyncProgressProvider : 
        IWebCatalogsService
    {
        /// <summary>
        /// Assigned in Initialize, not in the constructor. Initialize must therefore run before any
        /// call that reaches the dispatcher or the storages.
        /// </summary>
        WebCatalogsEventDispatcher mWebCatalogsEventsDispatcher;
        IProgressStorage mStorage;
        IDedicatedSyncerStorage mDedicatedSyncerStorage;
        readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public ServiceState ServiceState { get; private set; }

        public SyncerInfo ThisInstanceSyncer { get; private set; }

        public bool IsSwitchingToThisInstance { get; private set; }

        public bool IsStartingSyncFromThisInstnce { get; private set; }

        public WebCatalogDetails WebCatalog { get; private set; }

        [ImportingConstructor]
        public WebCatalogsSyncProgressProvider( IWorkspaceServiceProvider workspaceServiceProvider )
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        internal void Initialize( WebCatalogsEventDispatcher webCatalogsEventDispatcher )
        {
            mWebCatalogsEventsDispatcher = webCatalogsEventDispatcher;
            ServiceState = ServiceState.Initializing;
            mStorage = mWebCatalogsEventsDispatcher.ProgressStorage;
            mDedicatedSyncerStorage = mWebCatalogsEventsDispatcher.DedicatedSyncerStorage;
        }

        /// <summary>
        /// Records the active catalog and this instance's syncer. ThisInstanceSyncer is compared
        /// with the current syncer in GetProgressAsync.
        /// </summary>
        internal void WebCatalogIsActive( WebCatalogDetails webCatalogDetails, SyncerInfo thisInstanceSyncer )
        {
            ServiceState = ServiceState.Available;
            WebCatalog = webCatalogDetails;
            ThisInstanceSyncer = thisInstanceSyncer;
        }

        internal void WebCatalogIsNotActive()
        {
            ServiceState = ServiceState.NotAvailable;
        }

        internal void ComponentNotSupported()
        {
            ServiceState = ServiceState.NotSupported;
        }

        public async Task RefreshStatusAsync()
        {
            // Only a NotAvailable state triggers a recheck through the dispatcher. In any other
            // state the call does nothing.
            if( ServiceState == ServiceState.NotAvailable )
                await mWebCatalogsEventsDispatcher.CheckIfWebCatalogIsActiveAsync()
                                                  .ConfigureAwait( false );
        }

        public async Task SwithToThisInstanceAsync()
        {
            // A plain flag check, not a lock, that ignores repeated calls while a switch is still
            // running. The finally block clears the flag even if the dispatcher throws, so a
            // failed attempt does not block later ones.
            if( IsSwitchingToThisInstance )
                return;

            IsSwitchingToThisInstance = true;

            try
            {
                await mWebCatalogsEventsDispatcher.StartSyncingFromThisInstanceAsync()
                                                  .ConfigureAwait( false );
            }
            finally
            {
                IsSwitchingToThisInstance = false;
            }
        }

        public async Task StartSyncingFromThisInstanceAsync()
        {
            // Uses its own flag, separate from the switch flag, although both methods call the
            // same dispatcher method. One call of each can therefore run at the same time.
            if( IsStartingSyncFromThisInstnce )
                return;

            IsStartingSyncFromThisInstnce = true;

            try
            {
                await mWebCatalogsEventsDispatcher.StartSyncingFromThisInstanceAsync()
                                                  .ConfigureAwait( false );
            }
            finally
            {
                IsStartingSyncFromThisInstnce = false;
            }
        }

        public async Task<GetWebCatalogSyncProgressResult> GetProgressAsync()
        {
            // Throws while Initializing or when NotSupported. NotAvailable passes this check and
            // ends in WebCatalogNotActive.
            ValidateServiceState();

            if( ServiceState == ServiceState.Available )
            {
                var progress = await mStorage.GetSyncProgressAsync().ConfigureAwait( false ); 
                // Missing stored progress is reported as a result value, not as an exception.
                if( progress == null )
                    return GetWebCatalogSyncProgressResult.ProgressNotAvailable;

                // While changes are being synced they count as pending without a query. Otherwise
                // the workspace event log is checked.
                var hasChangesToSync = true;
                if( !progress.IsSyncingChanges )
                    hasChangesToSync = await HasUnprocessedEventsAsync( progress ).ConfigureAwait( false );

                var dedicatedSyncerInfo = await mDedicatedSyncerStorage.GetDedicatedSyncerAsync( CancellationToken.None )
                                                                       .ConfigureAwait( false );

                // Reports this instance as the current syncer when its ThisInstanceSyncer equals
                // progress.CurrentSyncer under the == operator.
                return GetWebCatalogSyncProgressResult
                    .WithProgress( WebCatalogsSyncProgressInfo
                                .FromSyncProgress( progress, hasChangesToSync, progress.IsSyncingChanges ),
                                ThisInstanceSyncer == progress.CurrentSyncer,
                                dedicatedSyncerInfo );
            }

            return GetWebCatalogSyncProgressResult.WebCatalogNotActive;
        }

        void ValidateServiceState()
        {
            if( ServiceState == ServiceState.Initializing )
                throw new InvalidOperationException( "Service is still initializing" );

            if( ServiceState == ServiceState.NotSupported )
                throw new NotSupportedException( "Service is not supported" );
        }

        async Task<bool> HasUnprocessedEventsAsync( WebCatalogSyncProgress progress )
        {
            // Runs a read-only workspace query for the newest event ID.
            var lastWorkspaceEventID = 
                await mWorkspaceServiceProvider.StartWorkspaceQueryAsync( ctx =>
                    ctx.GetDataProvider<IReadOnlyWorkspaceEventsDataProvider>().GetLastEventID() )
                                               .ConfigureAwait( false );

            // For example, 41 processed against 42 latest gives true, and 42 against 42 gives
            // false.
            return progress.LastWorkspaceEventID < lastWorkspaceEventID;
        }
    }
}
