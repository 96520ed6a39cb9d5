/*
 * Renders previews of PBR materials on a scene, offered to MEF as a new instance per import.
 * Initialize or InitializeAsync stores the dispatcher, viewport size, load options and frame mode,
 * then builds a MaterialVisualizerSceneRenderer, subscribes to its events and loads the scene;
 * most other members need that renderer to exist first. Most public operations forward to the
 * renderer, and its events are raised again with this object as sender. ReloadSceneAsync tears the
 * renderer down and builds a new one, keeping the workflow and the assigned textures. RenderFrame
 * produces each frame, either into one shared bitmap or into a fresh frozen bitmap per frame.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Input;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    /// <summary>
    /// NonShared makes MEF create a separate visualizer, and so a separate renderer and scene, for
    /// each import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IMaterialVisualizer))]
    internal class MaterialVisualizer : VisualizerBase, IMaterialVisualizer
    {
        private readonly IFileSystem                      mFileSystem;
        private readonly IPreviewsGenerator               mPreviewsGenerator;
        private readonly IPopupNotificationsQueue         mPopupNotificationsQueue;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;
        /// <summary>
        /// Workflow handed to each new scene renderer at creation; a reload restores the live
        /// workflow afterwards rather than relying on this value.
        /// </summary>
        private readonly PbrWorkflowType                  mWorkflowType;

        /// <summary>
        /// One options object serves both purposes: LoadMaterial passes it to MaterialLoader, and
        /// its TextureLoadOptions go to every scene renderer built by InitializeSceneRenderer.
        /// </summary>
        private readonly MaterialLoadOptions mMaterialLoadOptions = new MaterialLoadOptions
        {
            FlipImagesVertically = true,
            LoadTexturesIntoSlots = true
        };

        /// <summary>
        /// Shared with the scene renderer and with LoadMaterial, so both write activity to the same
        /// logger.
        /// </summary>
        private readonly ModelsVisualizerLogger mModelsVisualizerLogger = new ModelsVisualizerLogger();

        /// <summary>
        /// Records which initialize path succeeded, so ReloadSceneAsync rebuilds the scene the same
        /// way; it is set only after the load has completed.
        /// </summary>
        private bool            mIsRunningInAsyncMode;
        private ModelVisualizerFrameGenerationMode
                                mFrameGenerationMode = ModelVisualizerFrameGenerationMode.Stream;
        private MaterialVisualizerSceneRenderer mSceneRenderer;
        private LoadSceneOptions                mLoadOptions;

        /// <summary>
        /// Falls back to an empty list before initialization and after UnloadScene has cleared the
        /// renderer.
        /// </summary>
        public IReadOnlyList<IPbrTextureSlot> TextureSlots
            => mSceneRenderer != null
                ? mSceneRenderer.TextureSlots
                : ImmutableArray<IPbrTextureSlot>.Empty;

        public IReadOnlyList<FileExtension> SupportededImageFormats
            => mPreviewsGenerator.SupportedImageFormats;

        public IReadOnlyList<FileExtension> SupportedGeometryFormats
            => ModelVisualizerSupportedExtensions.SupportedGeometryFormats;

        public IReadOnlyList<FileExtension> SupportedMaterialFormats
            => ModelVisualizerSupportedExtensions.SupportedMaterialFormats;

        public IReadOnlyList<FileExtension> SupportedEnvironmentMapFormats
            => ModelVisualizerSupportedExtensions.SupportedEnvironmentMapFormats;

        /// <summary>
        /// Reads the renderer with no null fallback, unlike TextureSlots, so it needs a loaded
        /// scene.
        /// </summary>
        public PbrWorkflowType WorkflowType => mSceneRenderer.WorkflowType;

        public IModelRenderingSettings RenderingSettings => mModelRenderingSettings;

        public event             EventHandler                                LoadingMaterial;
        public event SingleValueArgsEventHandler<LoadPbrMaterialFromSourceResult> LoadingMaterialFinished;
        public event SingleValueArgsEventHandler<WorkflowChangeReason>   WorkflowChanged;
        public event SingleValueArgsEventHandler<IPbrTextureSlot>        TextureSourceChanged;

        /// <summary>
        /// MEF uses this constructor, which starts with the metallic-roughness workflow.
        /// </summary>
        [ImportingConstructor]
        public MaterialVisualizer(IFileSystem                      fileSystem,
                                  IPreviewsGenerator               previewsGenerator,
                                  IPopupNotificationsQueue         popupNotificationsQueue,
                                  IModelVisualizerSettingsProvider settingsProvider)
            : this(fileSystem, previewsGenerator, popupNotificationsQueue, settingsProvider,
                   PbrWorkflowType.MetallicRoughness)
        {
        }

        public MaterialVisualizer(IFileSystem                      fileSystem,
                                  IPreviewsGenerator               previewsGenerator,
                                  IPopupNotificationsQueue         popupNotificationsQueue,
                                  IModelVisualizerSettingsProvider settingsProvider,
                                  PbrWorkflowType                  workflowType)
        {
            mFileSystem              = fileSystem;
            mSettingsProvider        = settingsProvider;
            mWorkflowType            = workflowType;
            mPreviewsGenerator       = previewsGenerator;
            mPopupNotificationsQueue = popupNotificationsQueue;
            // Stays empty until FinalizeSceneLoad builds manipulators for the loaded scene
            // context.
            mSceneManipulators       = Enumerable.Empty<ISceneManipulator>();
        }

        /// <summary>
        /// Synchronous counterpart of InitializeAsync; any exception marks loading as failed and is
        /// then rethrown to the caller.
        /// </summary>
        public void Initialize(IDispatcher dispatcher,            Size viewportSize, LoadSceneOptions options,
                                            ModelVisualizerFrameGenerationMode frameMode)
        {
            try
            {
                mDispatcher  = dispatcher;
                mFrameGenerationMode = frameMode;
                ViewportSize = viewportSize;
                mLoadOptions = options;
                // The first frame bitmap is created after ViewportSize is set, which the bitmap
                // presumably depends on, and before the scene loads.
                mCurrentFrame = CreateFrameBitmap();
                LoadScene();
                mIsRunningInAsyncMode = false;
            }
            catch (Exception)
            {
                HasSceneLoadingFailed = true;
                throw;
            }
        }

        public async Task InitializeAsync(IDispatcher dispatcher, Size viewportSize, LoadSceneOptions options,
                                          ModelVisualizerFrameGenerationMode frameMode)
        {
            try
            {
                mDispatcher  = dispatcher;
                mFrameGenerationMode = frameMode;
                ViewportSize = viewportSize;
                mLoadOptions = options;
                mCurrentFrame = CreateFrameBitmap();
                await LoadSceneAsync();
                mIsRunningInAsyncMode = true;
            }
            catch (Exception)
            {
                HasSceneLoadingFailed = true;
                throw;
            }
        }

        /// <summary>
        /// Renders the first frame at time value 0 through the same path used for refresh requests.
        /// </summary>
        public void Start()
        {
            OnRefreshFrameRequired();
        }

        /// <summary>
        /// LoadingMaterial is raised before the load, and LoadingMaterialFinished is raised
        /// afterwards with the result, whether the load succeeded or failed. The renderer's
        /// material is replaced only when the loader reports success. An exception inside the load
        /// is logged and returned as an unexpected-error result rather than thrown.
        /// </summary>
        public LoadPbrMaterialFromSourceResult LoadMaterial(MaterialSource  materialSource,
                                                            RenderingQuality renderingQuality)
        {
            LoadPbrMaterialFromSourceResult result = null;
            RaiseLoadingMaterial();
            try
            {
                var loader = new MaterialLoader(mFileSystem, mPreviewsGenerator,
                                                DefaultTexturesProvider.Instance,
                                                new LoadMaterialParams(materialSource,
                                                                       mMaterialLoadOptions,
                                                                       renderingQuality));
                result = loader.Load();
                if (result.IsSuccessful)
                    mSceneRenderer.ChangeMaterial(loader.Material, result.TextureSlotSources);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while loading material");
                mModelsVisualizerLogger.AddActivityAsync("Error while loading material: {0}",
                                                          e.Message);
                result = LoadPbrMaterialFromSourceResult.WithUnexpectedError(materialSource, e);
            }
            RaiseLoadingMaterialFinished(result);
            return result;
        }

        public void ExitTextureInspectionMode()
        {
            mSceneRenderer.ExitTextureInspectionMode();
        }

        public void EnterTextureInspectionMode(IPbrTextureSlot slot)
        {
            mSceneRenderer.EnterTextureInspectionMode(slot);
        }

        public void ChangeWorkflowType(PbrWorkflowType workflowType)
        {
            mSceneRenderer.ChangeWorkflowType(workflowType);
        }

        public void RemoveTexture(PbrTextureSlotType slotType)
        {
            mSceneRenderer.RemoveTexture(slotType);
        }

        public void ChangeTexture(PbrTextureSlotType slotType, TextureSource textureSource)
        {
            mSceneRenderer.ChangeTexture(slotType, textureSource);
        }

        public void ChangeTextureStatus(PbrTextureSlotType slotType, bool isActive)
        {
            mSceneRenderer.ChangeTextureStatus(slotType, isActive);
        }

        /// <summary>
        /// The file path is stored before the source type switches to Custom, so when the type
        /// change is reported the custom path is already in place.
        /// </summary>
        public void ChangeGeometry(FilePath filePath)
        {
            ModelRenderingSettingsParams.SetCustomGeometryFilePath(mModelRenderingSettings, filePath);
            ModelRenderingSettingsParams.SetGeometrySourceType(mModelRenderingSettings, GeometrySourceType.Custom);
        }

        /// <summary>
        /// Same order as ChangeGeometry: path first, then the environment type.
        /// </summary>
        public void ChangeEnvironmentMap(FilePath filePath)
        {
            ModelRenderingSettingsParams.SetCustomEnvironmentMapFilePath(mModelRenderingSettings, filePath);
            ModelRenderingSettingsParams.SetEnvironmentType(mModelRenderingSettings, EnvironmentType.Custom);
        }

        /// <summary>
        /// Blocking variant of LoadSceneAsync; both share the setup and finishing steps, so they
        /// differ only in how the renderer loads.
        /// </summary>
        private void LoadScene()
        {
            InitializeSceneRenderer();
            mSceneRenderer.LoadScene(mLoadOptions, null, CancellationToken.None);
            FinalizeSceneLoad();
        }

        private async Task LoadSceneAsync()
        {
            InitializeSceneRenderer();
            await mSceneRenderer.LoadSceneAsync(mLoadOptions, null, CancellationToken.None);
            FinalizeSceneLoad();
        }

        /// <summary>
        /// A new renderer is built on every load, so the event subscriptions here must be matched
        /// by the removals in UnloadScene. PrepareRendering gets the viewport and rendering
        /// settings before the caller asks the renderer to load.
        /// </summary>
        private void InitializeSceneRenderer()
        {
            mSceneRenderer = new MaterialVisualizerSceneRenderer(mFileSystem, mDispatcher,
                                                                 mPreviewsGenerator,
                                                                 mModelsVisualizerLogger,
                                                                 mPopupNotificationsQueue,
                                                                 mSettingsProvider,
                                                                 mMaterialLoadOptions.TextureLoadOptions,
                                                                 mWorkflowType);
            mSceneRenderer.TextureSourceChanged         += OnSceneRendererTextureSourceChangedEventHandler;
            mSceneRenderer.WorkflowChanged              += OnSceneRendererWorkflowChangedEventHandler;
            mSceneRenderer.RequiresRefresh              += OnSceneRendererRequiresRefreshEventHandler;
            mSceneRenderer.LongRunningOperationStarted  += OnSceneRendererLongRunningOperationStartedEventHandler;
            mSceneRenderer.LongRunningOperationFinished += OnSceneRendererLongRunningOperationFinishedEventHandler;
            mSceneRenderer.PrepareRendering(ViewportSize, mModelRenderingSettings);
        }

        private void FinalizeSceneLoad()
        {
            // Applies the renderer's own current workflow back to it once the scene has loaded.
            mSceneRenderer.ChangeWorkflowType(WorkflowType);
            InitializeSceneManipulators(mSceneRenderer.SceneContext);
            IsSceneLoaded = true;
            // Snapshot of the camera state taken right after load, kept as the initial navigation
            // state.
            mInitialNavigationState = NavigationState;
            // Subscribed only after a successful load, so settings changes are not handled while
            // no scene exists; UnloadScene removes it.
            mModelRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;
        }

        /// <summary>
        /// IsSceneLoaded is cleared first, and manipulators are disposed, before the renderer goes
        /// away. The handlers are detached so the old renderer can no longer reach this object.
        /// Settings are saved before Dispose, and the field is nulled so TextureSlots returns an
        /// empty list afterwards.
        /// </summary>
        private void UnloadScene()
        {
            IsSceneLoaded = false;
            DisposeManipulators();
            if (mSceneRenderer != null)
            {
                mSceneRenderer.WorkflowChanged              -= OnSceneRendererWorkflowChangedEventHandler;
                mSceneRenderer.RequiresRefresh              -= OnSceneRendererRequiresRefreshEventHandler;
                mSceneRenderer.TextureSourceChanged         -= OnSceneRendererTextureSourceChangedEventHandler;
                mSceneRenderer.LongRunningOperationStarted  -= OnSceneRendererLongRunningOperationStartedEventHandler;
                mSceneRenderer.LongRunningOperationFinished -= OnSceneRendererLongRunningOperationFinishedEventHandler;
                mSceneRenderer.SaveSettings();
                mSceneRenderer.Dispose();
                mSceneRenderer                              = null;
            }
            mModelRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;
        }

        /// <summary>
        /// Runs on the dispatcher and brackets the whole rebuild with long-running start and finish
        /// events; the finally block makes sure finish is raised even if loading throws.
        /// </summary>
        protected override Task ReloadSceneAsync()
        {
            return mDispatcher.InvokeAsync(async () =>
            {
                RaiseLongRunningOperationStarted();
                try
                {
                    // Captures every slot that has a real source as a (slot type, source) pair
                    // before unloading, because afterwards TextureSlots is empty and WorkflowType
                    // cannot be read.
                    var textures =
                        TextureSlots.Select(s => Tuple.Create(s.SlotType, s.TextureSource))
                                    .Where(s => s.Item2.IsNotNullOrNone()).ToArray();
                    var workflowType = WorkflowType;
                    var navigationState = NavigationState;
                    UnloadScene();
                    // Uses the same sync or async load path that the visualizer was first
                    // initialized with.
                    if (mIsRunningInAsyncMode)
                        await LoadSceneAsync();
                    else
                        LoadScene();
                    // Restores the captured workflow first, then assigns each captured texture
                    // again by slot type. For example, two captured slots lead to two
                    // ChangeTexture calls.
                    ChangeWorkflowType(workflowType);
                    if (textures.Any())
                    {
                        foreach (var textureInfo in textures)
                            ChangeTexture(textureInfo.Item1, textureInfo.Item2);
                    }
                    // One refresh after all textures are restored, rendering at time value 0.
                    OnRefreshFrameRequired();
                }
                finally
                {
                    RaiseLongRunningOperationFinished();
                }
            });
        }

        /// <summary>
        /// Any rendering exception is logged and swallowed, so a failed frame raises no
        /// CurrentFrameChanged and the previous frame stays in place.
        /// </summary>
        private void RenderFrame(Int32 timeValue)
        {
            try
            {
                // OverwriteFrame renders into the same bitmap every time. Stream makes a fresh bitmap per
                // frame and freezes it, so the frame handed to listeners is never written to again
                // and can be read from other threads.
                if (mFrameGenerationMode == ModelVisualizerFrameGenerationMode.OverwriteFrame)
                    mSceneRenderer.Render(timeValue, ref mCurrentFrame);
                else
                {
                    mCurrentFrame = CreateFrameBitmap();
                    mSceneRenderer.Render(timeValue, ref mCurrentFrame);
                    // Render takes the bitmap by ref and may replace it, possibly with a bitmap
                    // that is already frozen, so it is frozen only when needed.
                    if (!mCurrentFrame.IsFrozen)
                        mCurrentFrame.Freeze();
                }
                RaiseCurrentFrameChanged(mCurrentFrame);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while rendering frame");
            }
        }

        /// <summary>
        /// Each refresh, whether from Start, the renderer or a reload, renders at time value 0.
        /// </summary>
        protected override void OnRefreshFrameRequired()
        {
            RenderFrame(0);
        }

        private void RaiseWorkflowChanged(WorkflowChangeReason reason)
        {
            WorkflowChanged?.Invoke(this, new SingleValueEventArgs<WorkflowChangeReason>(reason));
        }

        private void RaiseLoadingMaterial()
        {
            LoadingMaterial?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseLoadingMaterialFinished(LoadPbrMaterialFromSourceResult result)
        {
            LoadingMaterialFinished?.Invoke(this,
                                            new SingleValueEventArgs<LoadPbrMaterialFromSourceResult>(result));
        }

        /// <summary>
        /// The handlers below raise the renderer's events again so that subscribers only deal with
        /// this object; they are re-attached to each new renderer.
        /// </summary>
        private void OnSceneRendererWorkflowChangedEventHandler(Object sender, SingleValueEventArgs<WorkflowChangeReason> e)
        {
            RaiseWorkflowChanged(e.Value);
        }

        private void OnSceneRendererRequiresRefreshEventHandler(Object sender, EventArgs e)
        {
            OnRefreshFrameRequired();
        }

        private void OnSceneRendererTextureSourceChangedEventHandler(Object sender, SingleValueEventArgs<IPbrTextureSlot> e)
        {
            // Passes the renderer's event args through unchanged, with this object as the sender.
            TextureSourceChanged?.Invoke(this, e);
        }

        private void OnSceneRendererLongRunningOperationStartedEventHandler(Object sender, EventArgs e)
        {
            RaiseLongRunningOperationStarted();
        }

        private void OnSceneRendererLongRunningOperationFinishedEventHandler(Object sender, EventArgs e)
        {
            RaiseLongRunningOperationFinished();
        }

        /// <summary>
        /// Forwards rendering-settings changes to the base class handler; this is attached only
        /// while a scene is loaded.
        /// </summary>
        private void OnRenderingSettingsParamValueChangedEventHandler(Object sender, ParamValueChangedEventArgs e)
        {
            HandleRenderingSettingsParamValueChanged(e);
        }

        /// <summary>
        /// Disposal unloads the scene, saving the renderer settings and disposing the renderer,
        /// whatever the disposing flag is.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            UnloadScene();
        }
    }
}
