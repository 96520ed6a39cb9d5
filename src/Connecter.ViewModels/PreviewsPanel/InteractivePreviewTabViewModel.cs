/*
 * Hosts an interactive 3D viewport for the last selected item in the previews panel. The tab
 * claims the panel with maximum relevance when the visualizer factory supports Default mode for
 * that item's file. On session start it creates an InteractiveViewportViewModel, starts loading
 * its scene and copies the viewport's IsLoading through a PropertyChanged subscription. Disabling,
 * disposing or ending the session calls UnloadCurrentScene, which detaches and disposes the
 * viewport and clears the name and the failure message. Input handling is passed to the viewport
 * through the explicit interface property.
 */
using System.Drawing;
using System.Linq;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class InteractivePreviewTabViewModel :
        PreviewsPanelTabViewModel, IPreviewsPanel3DViewerViewModel, IPreviewsPanelInputHandligTabViewModel, IInputEventProcessor
    {
        #region Fields

        private readonly IDispatcherService mDispatcherService;
        private readonly IModelVisualizerFactory mModelVisualizerFactory;

        private string mAssetName;
        /// <summary>
        /// Created in ProcessAsset and released only in UnloadCurrentScene, which also removes this
        /// tab's PropertyChanged handler from it.
        /// </summary>
        private InteractiveViewportViewModel mInteractiveViewportViewModel;

        #endregion

        #region PreviewsPanelTabViewModel overrides

        protected override string IconID
        {
            get { return "3DFilesFilterIconGeometry"; }
        }

        #endregion

        #region IPreviewsPanel3DViewerViewModel Implementation

        public string AssetName
        {
            get { return mAssetName; }
            set
            {
                if (string.Equals(mAssetName, value))
                    return;

                mAssetName = value;
                OnPropertyChanged(nameof(AssetName));
            }
        }

        public PreviewsPanelFriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public InteractiveViewportViewModel InteractiveViewportViewModel
        {
            get { return mInteractiveViewportViewModel; }
            private set
            {
                mInteractiveViewportViewModel = value;
                OnPropertyChanged(nameof(InteractiveViewportViewModel));
            }
        }

        #endregion

        #region IPreviewsPanelInputHandligTabViewModel Implementation

        /// <summary>
        /// Returns null while no scene is loaded, so input has no viewport to reach.
        /// </summary>
        IPreviewsPanelInputHandlingViewModel IPreviewsPanelInputHandligTabViewModel.InputHandlingViewModel
        {
            get { return InteractiveViewportViewModel; }
        }

        #endregion

        #region Ctor

        public InteractivePreviewTabViewModel(
            IDispatcherService dispatcherService,
            ICurrentStateService stateService,
            IModelVisualizerFactory modelVisualizerFactory)
            : base(stateService)
        {
            mDispatcherService = dispatcherService;
            mModelVisualizerFactory = modelVisualizerFactory;

            FriendlyStateViewModel = new PreviewsPanelFriendlyStateViewModel();
        }

        #endregion

        #region PreviewsPanelTabViewModel overrides

        /// <summary>
        /// Only the last selected item is considered. Any() guards the call to Last(), which would
        /// throw on an empty selection.
        /// </summary>
        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (selectionSnapshot.SelectedItems.Any() &&
                mModelVisualizerFactory.GetSupportedModes(selectionSnapshot.SelectedItems.Last().Result.FilePath).Contains(ModelVisualizerMode.Default))
            {
                // A float.MaxValue relevance makes this tab win whenever the last selected item
                // supports the Default visualizer mode.
                return TabViewModelStatus.WithRelevance(float.MaxValue);
            }

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            UnloadCurrentScene();
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            UnloadCurrentScene();
        }

        /// <summary>
        /// The base session start runs first, and then the viewport is built for the last selected
        /// item.
        /// </summary>
        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);
            ProcessLastSelectedAsset(selectionSnapshot);
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            UnloadCurrentScene();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The handler is detached before Dispose, so nothing the old viewport raises afterwards
        /// reaches this tab. IsLoading is reset here because the viewport will no longer report it.
        /// Name and message are cleared even when no viewport exists.
        /// </summary>
        private void UnloadCurrentScene()
        {
            if (InteractiveViewportViewModel != null)
            {
                IsLoading = false;
                InteractiveViewportViewModel.PropertyChanged -= OnInteractiveViewportViewModelPropertyChangedEventHandler;
                InteractiveViewportViewModel.Dispose();
                InteractiveViewportViewModel = null;
            }

            AssetName = null;
            FriendlyStateViewModel.Hide();
        }

        /// <summary>
        /// An async void method, called from OnStartSession. It returns without doing anything
        /// unless the file supports Default mode. The handler is attached before the property is
        /// assigned, so the viewport's loading changes are copied from the start.
        /// </summary>
        private async void ProcessAsset(IBaseItem asset)
        {
            var modes = mModelVisualizerFactory.GetSupportedModes(asset.FilePath);

            if (modes.Contains(ModelVisualizerMode.Default))
            {
                var vm = CreateInteractiveViewportVM(asset);
                vm.PropertyChanged += OnInteractiveViewportViewModelPropertyChangedEventHandler;

                InteractiveViewportViewModel = vm;
                AssetName = asset.FileName.Value;
                
                // The scene loads at 512 by 512. A false result leaves the viewport in place and
                // shows a failure message over it.
                var loadResult = await InteractiveViewportViewModel.LoadSceneAsync(new Size(512, 512));

                if (!loadResult)
                    FriendlyStateViewModel.Show("3DFilesFilterIconGeometry", "Loading scene failed");
            }
        }

        private void ProcessLastSelectedAsset(ItemsSelectionSnapshot selectionSnapshot)
        {
            // The type pattern skips an empty selection, where LastOrDefault gives null, and any
            // last item that is not an ItemSupplyResult.
            if (selectionSnapshot.SelectedItems.LastOrDefault() is ItemSupplyResult item)
                ProcessAsset(item.Result);
        }

        private InteractiveViewportViewModel CreateInteractiveViewportVM(IBaseItem asset)
        {
            // Each viewport gets a new visualizer from the factory along with the shared
            // dispatcher service.
            return new InteractiveViewportViewModel(asset, mModelVisualizerFactory.Create(), mDispatcherService);
        }

        #endregion

        #region Notifying properties event handlers

        private void OnInteractiveViewportViewModelPropertyChangedEventHandler(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Events from a viewport that is no longer the current one are ignored, so a replaced
            // viewport cannot change this tab's IsLoading.
            if (!ReferenceEquals(sender, InteractiveViewportViewModel))
                return;

            if (e.PropertyName == nameof(InteractiveViewportViewModel.IsLoading))
                IsLoading = InteractiveViewportViewModel.IsLoading;
        }

        #endregion
    }
}
