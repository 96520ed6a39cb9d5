using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Composition;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.WebCatalogsEventsDispatcher
{
    /// <summary>
    /// View model of the web catalog window (WebCatalogsProgressWindow, opened by Tools -> Web
    /// Catalog): reads the sync progress of IWebCatalogsService while the window is open, tells
    /// who syncs the catalog, and lets this instance start the sync or take it over. NonShared, so
    /// each window gets its own; the window disposes it when it closes, which ends the reading.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("WebCatalogProgressViewModel")]
    internal class WebCatalogProgressViewModel : BaseViewModel
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(5);

        private readonly IWebCatalogsService mWebCatalogsService;
        private readonly CancellationTokenSource mCancellation = new CancellationTokenSource();
        private WebCatalogProgressViewModelState mState;
        private IWebCatalogsSyncProgress mSyncProgress;
        private bool mIsSyncingFromThisInstance;

        public WebCatalogProgressViewModelState State
        {
            get { return mState; }
            private set
            {
                if (mState == value)
                    return;

                mState = value;
                OnPropertyChanged(nameof(State));
                StartSyncCommand.RaiseCanExecuteChanged();
                SwitchToThisInstanceCommand.RaiseCanExecuteChanged();
            }
        }

        public WebCatalogDetails WebCatalog
        {
            get { return mWebCatalogsService.WebCatalog; }
        }

        /// <summary>
        /// Null until a progress has been stored for the catalog.
        /// </summary>
        public IWebCatalogsSyncProgress SyncProgress
        {
            get { return mSyncProgress; }
            private set
            {
                mSyncProgress = value;
                OnPropertyChanged(nameof(SyncProgress));
            }
        }

        public bool IsSyncingFromThisInstance
        {
            get { return mIsSyncingFromThisInstance; }
            private set
            {
                mIsSyncingFromThisInstance = value;
                OnPropertyChanged(nameof(IsSyncingFromThisInstance));
                SwitchToThisInstanceCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The instance that syncs, as last read: it is active while it is still the dedicated
        /// syncer, the only instance that keeps syncing (ExecutionChecker).
        /// </summary>
        public LastKnownSyncerAppInstanceState Syncer { get; private set; }

        public DelegateCommand StartSyncCommand { get; private set; }
        public DelegateCommand SwitchToThisInstanceCommand { get; private set; }

        [ImportingConstructor]
        public WebCatalogProgressViewModel(IWebCatalogsService webCatalogsService)
        {
            mWebCatalogsService = webCatalogsService;
            Syncer = new LastKnownSyncerAppInstanceState();
            StartSyncCommand = new DelegateCommand(StartSyncCommandAction, () => State == WebCatalogProgressViewModelState.SyncNotStarted);
            SwitchToThisInstanceCommand = new DelegateCommand(SwitchToThisInstanceCommandAction,
                () => State == WebCatalogProgressViewModelState.ShowingStatus && !IsSyncingFromThisInstance);

            RefreshWhileOpen();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mCancellation.Cancel();
        }

        private async void RefreshWhileOpen()
        {
            try
            {
                // A catalog made since the workspace opened is looked for once, when the window
                // opens (the service does so only when it found none).
                if (mWebCatalogsService.ServiceState == ServiceState.NotAvailable)
                    await mWebCatalogsService.RefreshStatusAsync();

                while (!mCancellation.IsCancellationRequested)
                {
                    await RefreshAsync();
                    await Task.Delay(RefreshInterval, mCancellation.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading the web catalog progress");
            }
        }

        private async Task RefreshAsync()
        {
            if (Syncer.IsRefreshingSyncerState)
                return;

            Syncer.IsRefreshingSyncerState = true;
            try
            {
                // The service has no progress to give while it is still checking the catalog, and
                // throws when the workspace does not support it.
                var serviceState = mWebCatalogsService.ServiceState;
                if (serviceState == ServiceState.Initializing || serviceState == ServiceState.NotSupported)
                {
                    State = WebCatalogProgressViewModelState.None;
                    return;
                }

                var result = await mWebCatalogsService.GetProgressAsync();

                SyncProgress = result.SyncProgress;
                IsSyncingFromThisInstance = result.IsSyncingFromCurrentInstance;
                OnPropertyChanged(nameof(WebCatalog));

                var currentSyncer = result.IsProgressAvailable ? result.SyncProgress.CurrentSyncer : null;
                Syncer.Username = currentSyncer != null ? currentSyncer.Username : null;
                Syncer.IsActive = currentSyncer != null && result.DedicatedSyncer != null && result.DedicatedSyncer.SyncerID == currentSyncer.SyncerID;

                if (result.WebCatalogStatus == WebCatalogStatus.NotActive)
                    State = WebCatalogProgressViewModelState.WebCatalogNotActive;
                else if (mWebCatalogsService.IsStartingSyncFromThisInstnce)
                    State = WebCatalogProgressViewModelState.StartingSync;
                else if (mWebCatalogsService.IsSwitchingToThisInstance)
                    State = WebCatalogProgressViewModelState.SwitchingToThisInstance;
                else if (!result.IsProgressAvailable)
                    State = WebCatalogProgressViewModelState.SyncNotStarted;
                else
                    State = WebCatalogProgressViewModelState.ShowingStatus;
            }
            finally
            {
                Syncer.IsRefreshingSyncerState = false;
                Syncer.LastRefreshTime = DateTime.Now;
                OnPropertyChanged(nameof(Syncer));
            }
        }

        private async void StartSyncCommandAction()
        {
            State = WebCatalogProgressViewModelState.StartingSync;
            try
            {
                await mWebCatalogsService.StartSyncingFromThisInstanceAsync();
                await RefreshAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while starting the web catalog sync");
            }
        }

        private async void SwitchToThisInstanceCommandAction()
        {
            State = WebCatalogProgressViewModelState.SwitchingToThisInstance;
            try
            {
                await mWebCatalogsService.SwithToThisInstanceAsync();
                await RefreshAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while switching the web catalog sync to this instance");
            }
        }
    }
}
