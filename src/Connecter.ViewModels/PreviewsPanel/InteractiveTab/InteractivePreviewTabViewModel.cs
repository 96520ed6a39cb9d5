/*
 * Drives the interactive 3D preview tab. When a session starts for a single selected item whose
 * file the visualizer factory supports, it builds an InteractiveViewportViewModel and loads a
 * square scene asynchronously. It then either publishes the resulting session through
 * SessionChanged, or raises StartingSessionFailed and shows a friendly message. The viewport's
 * IsLoading is mirrored onto the tab through a PropertyChanged subscription. Ending the session,
 * disabling and disposing all tear down through UnloadCurrentScene. While enabled, the tab watches
 * for a missing current asset reappearing on the file system and loads it on the next idle.
 */
namespace Connecter.ViewModels.PreviewsPanel.InteractiveTab
{
    using System;
    using Connecter.Components.ModelsVisualizer;
    using Connecter.Input;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using Connecter.UI;
    using sybelio;

    internal class InteractivePreviewTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanel3DViewerViewModel, IPreviewsPanelInputHandligTabViewModel
    {
        /// <summary>
        /// Width and height in pixels of the requested render area, so scenes load at 512x512.
        /// </summary>
        private const int SceneSize = 512;
        private readonly IDispatcherService mDispatcherService;
        private readonly IModelVisualizerFactory mModelVisualizerFactory;
        private readonly IActivityHistoryPresenterService mActivityHistoryPresenterService;
        private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;
        /// <summary>
        /// Item being previewed. It is recorded even when its file is missing, so the file-system
        /// handler can match it later.
        /// </summary>
        private IBaseItem mCurrentAsset;
        private InteractivePreviewSession mSession;
        private string mAssetName;
        private InteractiveViewportViewModel mInteractiveViewportViewModel;
        internal InteractivePreviewSession Session
        {
            get { return mSession; }
            set
            {
                // Assigning null over null raises nothing, so repeated unloads stay silent; any
                // other assignment, even the same session again, raises SessionChanged.
                if (mSession == null && value == null) return;
                mSession = value;
                RaiseSessionChanged();
            }
        }
        protected override string IconID
        {
            get { return "3DFilesFilterIconGeometry"; }
        }
        public override string ToolTip
        {
            get { return "Interactive Preview"; }
        }
        public string AssetName
        {
            get { return mAssetName; }
            set
            {
                // string.Equals treats two nulls as equal, so clearing an already cleared name
                // raises no notification.
                if (string.Equals(mAssetName, value)) return;
                mAssetName = value;
                OnPropertyChanged("AssetName");
            }
        }
        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }
        public InteractiveViewportViewModel InteractiveViewportViewModel
        {
            get { return mInteractiveViewportViewModel; }
            private set
            {
                mInteractiveViewportViewModel = value;
                OnPropertyChanged("InteractiveViewportViewModel");
            }
        }
        /// <summary>
        /// Panel input is routed straight to the viewport; this is null while no scene is loaded.
        /// </summary>
        IPreviewsPanelInputHandlingViewModel IPreviewsPanelInputHandligTabViewModel.InputHandlingViewModel
        {
            get { return InteractiveViewportViewModel; }
        }
        public event SingleValueArgsEventHandler<InteractivePreviewSession> SessionChanged;
        public event SingleValueArgsEventHandler<string> StartingSessionFailed;
        public InteractivePreviewTabViewModel(IDispatcherService dispatcherService, ICurrentStateService stateService, IModelVisualizerFactory modelVisualizerFactory, IActivityHistoryPresenterService activityHistoryPresenterService, IModelsVisualizerPresenterService modelsVisualizerPresenterService) : base(stateService)
        {
            mDispatcherService = dispatcherService;
            mModelVisualizerFactory = modelVisualizerFactory;
            mActivityHistoryPresenterService = activityHistoryPresenterService;
            mModelsVisualizerPresenterService = modelsVisualizerPresenterService;
            FriendlyStateViewModel = new FriendlyStateViewModel();
        }
        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // A supported single selection reports relevance 90; every other selection makes the
            // tab unavailable.
            if (IsAvailableFor(selectionSnapshot)) return TabViewModelStatus.WithRelevance(90);
            return TabViewModelStatus.NotAvailabe;
        }
        protected override void OnEnabled()
        {
            base.OnEnabled();
            // Subscribed only while enabled; OnDisabled removes the same handler before unloading
            // the scene.
            MessageBus.RegisterEventHandler<ItemMissingInFSChanged>(OnItemMissingInFSChangedEventHandler);
        }
        protected override void OnDisabled()
        {
            base.OnDisabled();
            MessageBus.UnregisterEventHandler<ItemMissingInFSChanged>(OnItemMissingInFSChangedEventHandler);
            UnloadCurrentScene();
        }
        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);
            if (IsAvailableFor(selectionSnapshot)) ProcessAsset(selectionSnapshot.FirstSelectedItem);
        }
        protected override void OnEndSession()
        {
            base.OnEndSession();
            UnloadCurrentScene();
        }
        private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
        {
            return selectionSnapshot.HasSignleSelectedItemOnly && mModelVisualizerFactory.SupportsGeometryModeFor(selectionSnapshot.LastSelectedItem.FilePath);
        }
        private void UnloadCurrentScene()
        {
            // The session is cleared first, so SessionChanged with null reaches listeners before
            // the viewport is disposed.
            Session = null;
            mCurrentAsset = null;
            if (InteractiveViewportViewModel != null)
            {
                // The tab's IsLoading is reset here because the handler that mirrors the
                // viewport's flag is detached next and could no longer report the end of loading.
                IsLoading = false;
                InteractiveViewportViewModel.PropertyChanged -= OnInteractiveViewportViewModelPropertyChangedEventHandler;
                // Disposing the viewport cancels its token and stops its input helper, which lets
                // its background scene task finish.
                InteractiveViewportViewModel.Dispose();
                InteractiveViewportViewModel = null;
            }
            AssetName = null;
            FriendlyStateViewModel.Hide();
        }
        /// <summary>
        /// Also reached from the file-system handler, which does not go through IsAvailableFor, so
        /// support is checked again. A cancelled load result is neither successful nor failed, so
        /// it leaves the session and the friendly state untouched.
        /// </summary>
        private async void ProcessAsset()
        {
            if (!mModelVisualizerFactory.SupportsGeometryModeFor(mCurrentAsset.FilePath)) return;
            var interactiveViewportVM = CreateInteractiveViewportVM(mCurrentAsset);
            // The handler is attached before LoadSceneAsync runs, so the IsLoading=true it sets at
            // once is mirrored onto the tab.
            interactiveViewportVM.PropertyChanged += OnInteractiveViewportViewModelPropertyChangedEventHandler;
            InteractiveViewportViewModel = interactiveViewportVM;
            AssetName = mCurrentAsset.FileName.Value;
            var loadResult = await InteractiveViewportViewModel.LoadSceneAsync(new System.Drawing.Size(SceneSize, SceneSize));
            if (loadResult.IsSuccessful) Session = loadResult.Session;
            else if (loadResult.HasFailed)
            {
                RaiseStartingSessionFailed(loadResult.ErrorMessage);
                FriendlyStateViewModel.Show("3DFilesFilterIconGeometry", loadResult.ErrorMessage);
            }
        }
        private void ProcessAsset(IBaseItem item)
        {
            // Stored before the missing-file check, so a later reappearance of this exact object
            // can trigger loading.
            mCurrentAsset = item;
            if (mCurrentAsset != null)
            {
                if (mCurrentAsset.IsFileMissingInFS)
                {
                    // No viewport is created for a missing file; only the placeholder message is
                    // shown.
                    FriendlyStateViewModel.Show("3DFilesFilterIconGeometry", "Nothing to see here");
                    return;
                }
                ProcessAsset();
            }
        }
        private InteractiveViewportViewModel CreateInteractiveViewportVM(IBaseItem asset)
        {
            return new InteractiveViewportViewModel(asset, mModelVisualizerFactory.Create(), mDispatcherService, mActivityHistoryPresenterService, mModelsVisualizerPresenterService);
        }
        private void RaiseSessionChanged()
        {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            var @event = SessionChanged;
            if (@event != null) @event(this, new SingleValueEventArgs<InteractivePreviewSession>(mSession));
        }
        private void RaiseStartingSessionFailed(string errorMessage)
        {
            var @event = StartingSessionFailed;
            if (@event != null) @event(this, new SingleValueEventArgs<string>(errorMessage));
        }
        private void OnItemMissingInFSChangedEventHandler(ItemMissingInFSChanged evnt)
        {
            var asset = mCurrentAsset;
            // The handler reacts only when the changed item is now present and is the very object
            // being previewed; the work is deferred to application idle.
            if (!evnt.Item.IsFileMissingInFS && asset != null && ReferenceEquals(asset, evnt.Item)) mDispatcherService.OnApplicationIdle(() =>
            {
                // These checks run again inside the idle callback, because the asset may have
                // changed or a viewport may exist by then; the null-viewport test stops a second
                // load.
                if (mCurrentAsset != null && ReferenceEquals(mCurrentAsset, evnt.Item) && InteractiveViewportViewModel == null)
                {
                    FriendlyStateViewModel.Hide();
                    ProcessAsset();
                }
            });
        }
        private void OnInteractiveViewportViewModelPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender check ignores notifications from any viewport other than the current one.
            if (ReferenceEquals(sender, InteractiveViewportViewModel) && e.PropertyName == "IsLoading")
            {
                IsLoading = InteractiveViewportViewModel.IsLoading;
            }
        }
        protected override void OnDispose()
        {
            base.OnDispose();
            // Disposal runs the same teardown as ending a session or disabling the tab.
            UnloadCurrentScene();
        }
    }
}
