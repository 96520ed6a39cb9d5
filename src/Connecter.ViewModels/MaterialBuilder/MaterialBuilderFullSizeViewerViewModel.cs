/*
 * Backs a full-size material viewer. Initialize starts LoadScene, which creates a visualizer for
 * the requested workflow type and wraps it in a new high-quality interactive viewport view model.
 * It then loads the scene, the material if one is given, the navigation state if one is given, and
 * finally replays the texture slot states, keeping IsLoading true throughout. The texture slot
 * helpers find the visualizer slot whose converted type matches the requested PbrTextureSlotType
 * and do nothing when none matches.
 */
using sybelio.Diagnostics;
using Connecter;
using Connecter.Components.MaterialBuilder;
using Connecter.Components.ModelsVisualizer;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.MaterialBuilder
{
    /// <summary>
    /// NonShared gives each import its own instance, so each viewer owns a separate viewport view
    /// model and visualizer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("MaterialBuilderFullSizeViewerViewModel")]
    internal class MaterialBuilderFullSizeViewerViewModel : 
        BaseViewModel, IMaterialBuilderFullSizeViewerViewModel, IMaterialBuilderViewModelBase
    {
        #region Fields

        private readonly IDispatcherService mDispatcherService;
        /// <summary>
        /// Backing field for IsLoading; the setter raises a change only when the value actually
        /// differs.
        /// </summary>
        private bool mIsLoading;

        private MaterialBuilderInteractiveViewportViewModel mInteractiveViewportViewModel;

        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IDragDropDataObjectManager mDragDropDataObjectManager;
        private readonly IMaterialVisualizerFactory mMaterialVisualizerFactory;

        #endregion

        #region Properties

        public bool IsLoading
        {
            get { return mIsLoading; }
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Replaced on each LoadScene call; the setter raises a change every time so bound views
        /// pick up the new viewport.
        /// </summary>
        public MaterialBuilderInteractiveViewportViewModel InteractiveViewportViewModel 
        {
            get { return mInteractiveViewportViewModel; }
            protected set
            {
                mInteractiveViewportViewModel = value;
                OnPropertyChanged("InteractiveViewportViewModel");
            }
        }

        /// <summary>
        /// Exposes the same viewport view model through the IInteractiveToolViewModel interface,
        /// typed as an input event processor.
        /// </summary>
        Input.IInputEventProcessor IInteractiveToolViewModel.InteractiveViewportViewModel
        {
            get { return mInteractiveViewportViewModel; }
        }

        #endregion

        #region Constructors

        [ImportingConstructor]
        public MaterialBuilderFullSizeViewerViewModel(
            IDispatcherService dispatcherService,
            IPopupNotificationsQueue popupNotificationsQueue,
            IDragDropDataObjectManager dragDropDataObjectManager,
            IMaterialVisualizerFactory materialVisualizerFactory)
        {
            mDispatcherService = dispatcherService;

            mPopupNotificationsQueue = popupNotificationsQueue;
            mDragDropDataObjectManager = dragDropDataObjectManager;
            mMaterialVisualizerFactory = materialVisualizerFactory;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// LoadScene is async void, so Initialize returns at its first await; finishing is visible
        /// only through IsLoading going back to false.
        /// </summary>
        public void Initialize(OpenMaterialBuilderParams prms)
        {
            LoadScene(prms);
        }

        void IMaterialBuilderViewModelBase.OpenFullSizeViewer(MaterialSource materialSource, SceneNavigationState sceneNavigationState)
        {
        }

        #endregion

        #region Private Methods

        private async void LoadScene(OpenMaterialBuilderParams prms)
        {
            // The visualizer kind comes from the workflow type converted by
            // ToModelsVisualizerType.
            var materialVisualizer = mMaterialVisualizerFactory.Create(prms.WorkflowType.ToModelsVisualizerType());

            InteractiveViewportViewModel = new MaterialBuilderInteractiveViewportViewModel(
                this,
                mPopupNotificationsQueue,
                mDragDropDataObjectManager,
                materialVisualizer,
                mDispatcherService,
                false,
                RenderingQuality.High,
                prms.MaterialSource);

            // Set after the viewport view model exists and reset in finally, so it returns to
            // false even when a load step throws.
            IsLoading = true;
            try
            {
                // The scene loads before the material and the navigation state, and slot states
                // come last so slot lookups see the slots present after the material load.
                await InteractiveViewportViewModel.LoadSceneAsync(DefaultModelRenderingSettings.ViewportSize);
                // Skipped when the source is null or none.
                if (prms.MaterialSource.IsNotNullOrNone())
                {
                    await InteractiveViewportViewModel.LoadMaterialAsync(prms.MaterialSource);
                }

                if (prms.SceneNavigationState != null)
                {
                    await InteractiveViewportViewModel.SetSceneNavigationStateAsync(prms.SceneNavigationState);
                }

                await ProcessTextureSlotStates(prms.TextureSlotStates);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so any steps after the failing one are
                // skipped.
                Log.Error(ex, "Error while loading scene");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Two modes. If any state asks for inspection, only the first such state is handled: its
        /// texture is set if it is a file path, then inspection mode is entered, and every other
        /// state is ignored. For example, with A inspecting and B lacking a texture, B's texture is
        /// not removed. Otherwise each state is applied in sequence.
        /// </summary>
        private async Task ProcessTextureSlotStates(IEnumerable<MaterialBuilderTextureSlotState> textureSlotStates)
        {
            var slotWithTextureInInspectionMode = textureSlotStates.FirstOrDefault(s => s.InspectTexture);
            if (slotWithTextureInInspectionMode != null)
            {
                if(slotWithTextureInInspectionMode.TextureSource.IsFilePath())
                {
                    await ChangeTextureAsync(slotWithTextureInInspectionMode.SlotType, slotWithTextureInInspectionMode.TextureSource);
                }
                EnterInspectionMode(slotWithTextureInInspectionMode.SlotType);
            }
            else
            {
                // Per state: a file-path texture is applied first, then the texture is removed if
                // HasTexture is false, then the slot is deactivated if IsActive is false.
                foreach(var state in textureSlotStates)
                {
                    if (state.TextureSource.IsFilePath())
                    {
                        await ChangeTextureAsync(state.SlotType, state.TextureSource);
                    }

                    if (!state.HasTexture)
                    {
                        await RemoveTextureAsync(state.SlotType);
                    }
                    // Status is changed only for inactive slots, so isActive is always false on
                    // this path; active slots are left untouched.
                    if (!state.IsActive)
                    {
                        ChangeTextureStatus(state.SlotType, state.IsActive);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous wrapper over OnPbrSlot; it does nothing when the visualizer has no matching
        /// slot.
        /// </summary>
        private void ChangeTextureStatus(PbrTextureSlotType slotType, bool isActive)
        {
            OnPbrSlot(slotType, slot => {
                mInteractiveViewportViewModel.ChangeTextureStatusAsync(slot, isActive);
            });
        }

        private Task RemoveTextureAsync(PbrTextureSlotType slotType)
        {
            return OnPbrSlotAsync(slotType, slot => mInteractiveViewportViewModel.RemoveTextureAsync(slot));
        }

        private void EnterInspectionMode(PbrTextureSlotType slotType)
        {
            OnPbrSlot(slotType, slot => {
                mInteractiveViewportViewModel.ChangeTextureInspectionModeAsync(slot, true);
            });
        }

        private Task ChangeTextureAsync(PbrTextureSlotType slotType, TextureSource textureSource)
        {
            return OnPbrSlotAsync(slotType, slot => mInteractiveViewportViewModel.ChangeTextureAsync(slot, textureSource));
        }


        /// <summary>
        /// Each visualizer slot type is converted with ToConnecterType and compared; the first
        /// match gets the action, and no match means the action is never called and no error is
        /// raised.
        /// </summary>
        private void OnPbrSlot(PbrTextureSlotType slotType, Action<IPbrTextureSlot> action)
        {
            var slot = mInteractiveViewportViewModel
                .MaterialVisualizer
                .TextureSlots.FirstOrDefault(s => s.SlotType.ToConnecterType() == slotType);
            if (slot != null)
            {
                action(slot);
            }
        }

        /// <summary>
        /// Async twin of OnPbrSlot; with no matching slot the returned task completes without
        /// running the action.
        /// </summary>
        private async Task OnPbrSlotAsync(PbrTextureSlotType slotType, Func<IPbrTextureSlot, Task> action)
        {
            var slot = mInteractiveViewportViewModel
                .MaterialVisualizer
                .TextureSlots.FirstOrDefault(s => s.SlotType.ToConnecterType() == slotType);
            if (slot != null)
            {
                await action(slot);
            }
        }
        #endregion
    }
}
