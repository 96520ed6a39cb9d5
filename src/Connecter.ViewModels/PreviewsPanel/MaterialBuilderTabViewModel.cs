/*
 * Drives the material builder tab of the previews panel, which holds one MaterialPreviewViewModel
 * at a time, a list of per-slot view models and a selectable list of PBR workflow names. LoadScene
 * creates a visualizer from the factory and wraps it in a preview. It then applies the selected
 * workflow, builds one slot view model per texture slot, subscribes to WorkflowChanged and starts
 * an asynchronous scene load, with IsLoading set while the load runs. Changing the selected
 * workflow re-applies it to the preview, and a WorkflowChanged event from the visualizer rebuilds
 * the slot list through the dispatcher. UnloadCurrentScene runs when the tab is disabled or
 * disposed; it unhooks the preview, disposes it and clears it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Data;

using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;

using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialBuilderTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelMaterialBuilderTabViewModel, IPreviewsPanelInputHandligTabViewModel
	{
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IDispatcherService mDispatcherService;
        private readonly IMaterialVisualizerFactory mMaterialVisualizerFactory;

        /// <summary>
        /// Holds the slot view models typed as BaseViewModel; SyncTextureSlots disposes and
        /// replaces all of them on every rebuild.
        /// </summary>
        protected readonly ObservableCollectionEx<BaseViewModel> mItems;
        protected ListCollectionView mItemsCollectionView;

        protected readonly ObservableCollectionEx<string> mWorkflows;
        protected ListCollectionView mWorkflowsCollectionView;

        private MaterialPreviewViewModel mLargeImageViewModel;

        /// <summary>
        /// The viewport size passed to LoadSceneAsync.
        /// </summary>
        private readonly Size mViewportSize = new Size(512, 512);

        public MaterialBuilderTabViewModel(IDispatcherService dispatcherService, ICurrentStateService stateService, IFileBrowserDialog fileBrowserDialog, IMaterialVisualizerFactory materialVisualizerFactory)
            : base(stateService)
        {
            mFileBrowserDialog = fileBrowserDialog;
            mDispatcherService = dispatcherService;
            mMaterialVisualizerFactory = materialVisualizerFactory;

            mItems = new ObservableCollectionEx<BaseViewModel>();
            mItemsCollectionView = new ListCollectionView(mItems);

            // The workflow list holds the enum member names, so SyncWorkflow can turn the current
            // item back into a PbrWorkflowType with Enum.Parse.
            var pbrWorkflowsNames = Enum.GetNames(typeof (PbrWorkflowType));
            mWorkflows = new ObservableCollectionEx<string>(pbrWorkflowsNames);
            mWorkflowsCollectionView = new ListCollectionView(mWorkflows);
            mWorkflowsCollectionView.CurrentChanged += OnWorkflowsCollectionViewCurrentChangedEventHandler;
        }

        /// <summary>
        /// Called by the slot commands, and forwards to the current preview; it relies on
        /// mLargeImageViewModel being set.
        /// </summary>
        internal void ChangeTexture(MaterialBuilderMaterialSlotViewModel vm, FilePath filePath)
        {
            mLargeImageViewModel.ChangeTexture(vm.MaterialSlot, filePath);
        }

        #region Overrides of PreviewsPanelTabViewModel

        protected override string IconID
        {
            get
            {
                return "MaterialFilesFilterIconGeometry";
            }
        }

        #endregion

        #region Implementation of IPreviewsPanelMaterialBuilderTabViewModel
        
        public ICollectionView Items
        {
            get
            {
                return mItemsCollectionView;
            }
        }

        public ICollectionView Workflows
        {
            get
            {
                return mWorkflowsCollectionView;
            }
        }

        public MaterialPreviewViewModel LargeImageViewModel
        {
            get
            {
                return mLargeImageViewModel;
            }
            protected set
            {
                mLargeImageViewModel = value;
                OnPropertyChanged("LargeImageViewModel");
            }
        }

        #endregion

        #region Implementation of IPreviewsPanelInputHandligTabViewModel

        /// <summary>
        /// Exposes the preview as the tab's input handler, so the value is null whenever no scene
        /// is loaded.
        /// </summary>
        IPreviewsPanelInputHandlingViewModel IPreviewsPanelInputHandligTabViewModel.InputHandlingViewModel
        {
            get
            {
                return mLargeImageViewModel;
            }
        }
        #endregion

        private void SyncWorkflow()
        {
            if (LargeImageViewModel != null)
            {
                // The current item of the workflow view is a name string, and it is parsed back to
                // the enum before being handed to the preview.
                LargeImageViewModel.ChangeWorkflow((PbrWorkflowType) Enum.Parse(typeof(PbrWorkflowType), (string)mWorkflowsCollectionView.CurrentItem));
            }
        }

        private void SyncTextureSlots()
        {
            // Old slot view models are disposed before the list is cleared, so replaced items do
            // not stay alive through their own state.
            foreach (var baseViewModel in mItems)
                baseViewModel.Dispose();

            mItems.Clear();
            if (LargeImageViewModel != null)
            {
                // One slot view model is built for each texture slot the visualizer reports for
                // its current workflow.
                foreach (var materialSlot in LargeImageViewModel.MaterialVisualizer.TextureSlots)
                {
                    mItems.Add(new MaterialBuilderMaterialSlotViewModel(this, mFileBrowserDialog, materialSlot));
                }
            }
        }

        private void LoadScene()
        {
            var materialVisualizer = mMaterialVisualizerFactory.Create();

            // Setting the property raises PropertyChanged, so the view binds to the new preview
            // before the workflow and slots are synced.
            LargeImageViewModel = new MaterialPreviewViewModel(materialVisualizer, mDispatcherService);
            
            SyncWorkflow();
            SyncTextureSlots();

            // The subscription follows both syncs, so a WorkflowChanged raised during SyncWorkflow
            // does not reach the handler; the slot list has already been built directly.
            materialVisualizer.WorkflowChanged += OnMaterialVisualizerWorkflowChangedEventHandler;

            IsLoading = true;
            // IsLoading is cleared in a continuation that runs on the captured context once the
            // load finishes.
            LargeImageViewModel.LoadSceneAsync(mViewportSize).CaptureContext().WhenFinishes(() =>
            {
                IsLoading = false;
            });
        }

        private void UnloadCurrentScene()
        {
            if (LargeImageViewModel != null)
            {
                // Clears the loading indicator at once, since the scene being loaded is about to
                // be disposed.
                IsLoading = false;

                // The handler is removed before disposal, so the old visualizer no longer triggers
                // slot rebuilds on this tab.
                LargeImageViewModel.MaterialVisualizer.WorkflowChanged -= OnMaterialVisualizerWorkflowChangedEventHandler;
                LargeImageViewModel.Dispose();
                LargeImageViewModel = null;
            }
        }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // Reports the lowest possible relevance whatever the selection is.
            return TabViewModelStatus.WithRelevance(float.MinValue);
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

        private void OnMaterialVisualizerWorkflowChangedEventHandler(object sender, EventArgs e)
        {
            // The slot rebuild is queued through the dispatcher service rather than run inside the
            // event handler.
            mDispatcherService.SendWorkAsync(SyncTextureSlots);
        }

        private void OnWorkflowsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
        {
            SyncWorkflow();
        }
	}
}
