/*
 * Loads a 3D model file through an Assimp-based loader and renders it with an OpenGL scene
 * renderer, keeping its rendering settings in sync with a shared settings provider.
 * PrepareRendering must run first, because loading passes on the viewport and the settings object
 * that it stores. Loading yields a scene, then a camera/light context, an initialized renderer,
 * animation info and event hooks, in that order. The scene and renderer are owned by one object
 * holder, so a single dispose releases both. Setting changes flow both ways between the provider
 * and the local parameters, through one shared cascade guard.
 */
using sybelio;
using sybelio.IO;
using Sybelio.Graphics;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Assimp;
using Connecter.Model;
using Connecter.Services;
using Connecter.IO;
using System.Drawing;
using PixelFormat = System.Windows.Media.PixelFormat;
using System.Windows;
using System.Threading;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Scene renderer whose frame, preview and animation calls all forward to the renderer created
    /// during a successful load, together with the current SceneContext.
    /// </summary>
    internal class AssimpSceneRenderer : ISceneRenderer
    {
        private readonly IFileSystem mFileSystem;
        private readonly IDispatcher mDispatcher;
        private readonly IActivityLogger mModelsVisualizerLogger;
        private readonly IImagePreviewsGenerator mImagePreviesGenerator;

        /// <summary>
        /// Created during a load and set back to null by DisposeResources, so Render, RenderPreview
        /// and the animation calls need a loaded scene.
        /// </summary>
        private SceneRendererGL mSceneRenderer;
        private ModelRenderingSettings mModelRenderingSettings;
        private IModelVisualizerSettingsProvider mSettingsProvider;

        /// <summary>
        /// Owns the loaded scene and the renderer; disposing it releases both together.
        /// </summary>
        private readonly ObjectHolder mObjectsHolder;

        private readonly FilePath mFilePath;

        /// <summary>
        /// Set as soon as the loader reports a scene. It gates the settings-change handler and
        /// decides which cleanup path Dispose takes.
        /// </summary>
        private bool mIsSceneLoaded;
        /// <summary>
        /// Set only by changes to persistable parameters; SaveSettings writes nothing while it is
        /// false.
        /// </summary>
        private bool mHasChangedInSettings;

        private Viewport mViewport;

        public event EventHandler RequiresRefresh;
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;
        public event EventHandler LongRunningOperationStarted;
        public event EventHandler LongRunningOperationFinished;

        /// <summary>
        /// Null until a load builds it, and null again after DisposeResources.
        /// </summary>
        public SceneContext SceneContext { get; private set; }

        /// <summary>
        /// Stays AnimationInfo.None unless the loaded scene has at least one animation.
        /// </summary>
        public AnimationInfo AnimationInfo { get; private set; }

        /// <summary>
        /// This renderer exposes no scene state, and it ignores the state passed to the load
        /// methods.
        /// </summary>
        public ISceneState SceneState => null;

        #region Construction and Setup
        /// <summary>
        /// Only stores dependencies; no file access or rendering setup happens here.
        /// </summary>
        public AssimpSceneRenderer(IFileSystem fileSystem, IDispatcher dispatcher, IActivityLogger modelsVisualizerLogger, IImagePreviewsGenerator imagePreviesGenerator, IModelVisualizerSettingsProvider settingsProvider, FilePath filePath)
        {
            mFileSystem = fileSystem;
            mDispatcher = dispatcher;
            mModelsVisualizerLogger = modelsVisualizerLogger;
            mImagePreviesGenerator = imagePreviesGenerator;
            mFilePath = filePath;
            mSettingsProvider = settingsProvider;
            AnimationInfo = AnimationInfo.None;
            mObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Normal);
        }
        #endregion

        #region ISceneRenderer's methods
        /// <summary>
        /// Stores the viewport for the loader and fills the settings with defaults. It then passes
        /// the same settings object to the provider to load and register under the Assimp
        /// parameter-set GUID.
        /// </summary>
        public void PrepareRendering(System.Drawing.Size viewportSize, ModelRenderingSettings renderingSettings)
        {
            mViewport = new Viewport(viewportSize);
            mModelRenderingSettings = renderingSettings;
            // Defaults are added before the provider loads into this settings object, and before
            // the parameter collection is registered.
            mModelRenderingSettings.Parameters.Add(ModelRenderingSettingsParams.ShadingModeDescriptor, DefaultModelRenderingSettings.ShadingMode);
            mModelRenderingSettings.Parameters.Add(ModelRenderingSettingsParams.ShowGridParamDescriptor, false);
            mModelRenderingSettings.Parameters.Add(ModelRenderingSettingsParams.WireframeColorDescriptor, DefaultModelRenderingSettings.WireframeColor);
            mModelRenderingSettings.Parameters.Add(ModelRenderingSettingsParams.AmbientColorDescriptor, DefaultModelRenderingSettings.AmbientColor);
            mModelRenderingSettings.Parameters.Add(ModelRenderingSettingsParams.LightIntensityDescriptor, 1.0f);
            mSettingsProvider.LoadRenderingSettings(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, mModelRenderingSettings);
            mSettingsProvider.RegisterOrSyncActiveParamSet(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, mModelRenderingSettings.Parameters);
        }

        /// <summary>
        /// Synchronous load: the loader reads the file at mFilePath and is bound to the viewport
        /// and cancellation token. On any exception, everything the holder owns is disposed and the
        /// exception is rethrown.
        /// </summary>
        public LoadSceneVisualizerResult LoadScene(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            try
            {
                var sceneLoader = new AssimpSceneLoader(mFileSystem, 
                                                        mModelsVisualizerLogger, 
                                                        new AssimpSceneSource(mFilePath), 
                                                        mViewport, 
                                                        AssimpSceneLoadOptions.LoadSkepetonAndAssignRenderer, 
                                                        cancellation);
                sceneLoader.Run();
                FinalizeSceneLoad(sceneLoader);
                return LoadSceneVisualizerResult.WithoutWarnings();                
            }
            catch (Exception)
            {
                DisposeResources();
                throw;
            }
        }

        /// <summary>
        /// Async counterpart of LoadScene that does the scene check inline and awaits renderer
        /// initialization.
        /// </summary>
        public async Task<LoadSceneVisualizerResult> LoadSceneAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            try
            {
                var sceneLoader = new AssimpSceneLoader(mFileSystem, 
                                                        mModelsVisualizerLogger, 
                                                        new AssimpSceneSource(mFilePath), 
                                                        mViewport, 
                                                        AssimpSceneLoadOptions.LoadSkepetonAndAssignRenderer, 
                                                        cancellation);
                await sceneLoader.RunAsync();

                // A loader that finished without a scene is reported as a UserException after
                // releasing resources.
                if (!sceneLoader.HasScene)
                {
                    DisposeResources();
                    throw new UserException("Scene not available");
                }

                // Set before the renderer is created, so a failure in a later step still makes
                // Dispose take the full DisposeResources path.
                mIsSceneLoaded = true;

                MVScene scene = sceneLoader.Scene;

                // Registering the scene with the holder ties its lifetime to the renderer's
                // cleanup.
                mObjectsHolder.Add(scene);

                await FinalizeSceneLoadAsync(scene);

                return LoadSceneVisualizerResult.WithoutWarnings();
            }
            catch (Exception)
            {
                DisposeResources();
                throw;
            }
        }

        /// <summary>
        /// Frame is passed by reference, so the GL renderer may hand back a different bitmap
        /// instance.
        /// </summary>
        public void Render(int timeValue, ref WriteableBitmap frame)
        {
            mSceneRenderer.RenderFrame(SceneContext, timeValue, ref frame);
        }

        public bool EnterAnimationMode()
        {
            return mSceneRenderer.EnterAnimationMode();
        }

        public void ExitAnimationMode()
        {
            mSceneRenderer.ExitAnimationMode();
        }

        public BitmapSource RenderPreview(int timeValue, System.Drawing.Size previewSize)
        {
            return mSceneRenderer.RenderPreview(SceneContext, timeValue, previewSize);
        }

        /// <summary>
        /// Navigation state is not applied by this renderer.
        /// </summary>
        public void SetState(SceneNavigationState navigationState)
        {
        }

        /// <summary>
        /// For example, if only a non-persistable parameter changed after load, the flag stays
        /// false and nothing is saved.
        /// </summary>
        public void SaveSettings()
        {
            if (mHasChangedInSettings)
            {
                mSettingsProvider.SaveRenderingSettings(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, mModelRenderingSettings);
            }
        }
        #endregion

        #region InitializeScene
        /// <summary>
        /// Order matters: the context and renderer must exist before the settings events are
        /// hooked. Otherwise a setting change could request a refresh with no renderer behind it.
        /// </summary>
        private void FinalizeSceneLoad(AssimpSceneLoader sceneLoader)
        {
            if (!sceneLoader.HasScene)
                throw new UserException("Scene not available");

            mIsSceneLoaded = true;

            MVScene scene = sceneLoader.Scene;
            mObjectsHolder.Add(scene);

            CreateSceneContext(scene);
            CreateRenderer(scene);
            LoadAnimation(scene);
            HookToEvents();
        }

        private async Task FinalizeSceneLoadAsync(MVScene scene)
        {
            CreateSceneContext(scene);

            await CreateRendererAsync(scene);

            LoadAnimation(scene);

            HookToEvents();
        }

        private void CreateSceneContext(MVScene scene)
        {
            SceneContext = new SceneContext(scene.Camera,
                                            scene.MainLight,
                                            scene.BoundingBox,
                                            -Math.PI / 3, // Default -60° rotation in the Y axis
                                            Math.PI / 6); // Default 30° rotation in the X axis
        }

        private async Task CreateRendererAsync(MVScene scene)
        {
            // The renderer is created through the holder, so it is disposed together with the
            // scene.
            mSceneRenderer = mObjectsHolder.Add(() => new SceneRendererGL(mFileSystem, 
                                                                          mModelsVisualizerLogger, 
                                                                          mImagePreviesGenerator, 
                                                                          mModelRenderingSettings, 
                                                                          scene) );
            RenderingSetupResult renderingSetupResult = await mSceneRenderer.InitializeAsync();
            ProcessRenderingSetupResult(renderingSetupResult);
        }

        private void CreateRenderer(MVScene scene)
        {
            mSceneRenderer = mObjectsHolder.Add(() => new SceneRendererGL(mFileSystem, 
                                                                          mModelsVisualizerLogger, 
                                                                          mImagePreviesGenerator, 
                                                                          mModelRenderingSettings, 
                                                                          scene));
            RenderingSetupResult renderingSetupResult = mSceneRenderer.Initialize();
            ProcessRenderingSetupResult(renderingSetupResult);
        }

        /// <summary>
        /// Logs each texture load error's message; as an async void method, its callers continue
        /// without waiting for the log writes.
        /// </summary>
        private async void ProcessRenderingSetupResult(RenderingSetupResult result)
        {
            // Log texture load warnings
            if (result.MaterialsLoadResult.TextureLoadErrors.Any())
            {
                foreach (Exception e in result.MaterialsLoadResult.TextureLoadErrors)
                {
                    await mModelsVisualizerLogger.AddActivityAsync("Error while loading texture: {0}", e.Message);
                }
            }
        }

        private void LoadAnimation(MVScene scene)
        {
            // Only the first animation is exposed. A scene with none leaves AnimationInfo at None.
            var firstAnim = scene.Animations.FirstOrDefault();
            if (firstAnim != null)
            {
                AnimationInfo = new AnimationInfo(firstAnim.Name, firstAnim.DurationInTicks, firstAnim.TicksPerSecond);
            }
        }

        private void HookToEvents()
        {
            // Subscribes in both directions: provider-side changes flow in, and local parameter
            // changes flow out.
            mSettingsProvider.ParameterSetChanged += OnSettingsProviderParamValueChangedEventHandler;
            mModelRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;
        }

        private void RaiseRequiresRefresh()
        {
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Both handlers wrap their work in this single guard instance, so the provider-to-settings
        /// and settings-to-provider syncs share one lock.
        /// </summary>
        private readonly EventCascadeGuard mSyncParametersGuard = new EventCascadeGuard();

        /// <summary>
        /// Ignores parameter sets of other renderers. A matching change is applied to the local
        /// parameters through the dispatcher, without resuming on the captured context.
        /// </summary>
        private void OnSettingsProviderParamValueChangedEventHandler(object sender, ParameterSetChangedEventArgs e)
        {
            if (e.ParamSetGuid == ModelRenderingSettingsParams.AssimpRendererParamSetGuid)
            {
                mSyncParametersGuard.GuardAndActivateAsync(async () =>
                {
                    await mDispatcher.InvokeAsync(() => mModelRenderingSettings.Parameters.SetValue(e.ParamValueChangedEventArgs.ParamDescriptor,
                                                                                                    e.ParamValueChangedEventArgs.NewValue)).ConfigureAwait(false);
                }, continueOnCapturedContext: false); // locked from activating twice simultaneously;
            }
        }

        /// <summary>
        /// Ignored until a scene is loaded. The provider notification runs inside the guard, but
        /// RequiresRefresh is raised for every change after load.
        /// </summary>
        private void OnRenderingSettingsParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            if (!mIsSceneLoaded)
                return;
            mSyncParametersGuard.GuardAndActivate(() =>
            {
                if (e.ParamDescriptor.IsParamPersistable)
                    mHasChangedInSettings = true;
                mSettingsProvider.OnRenderingSettingsParamValueChanged(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, e);
            });
            RaiseRequiresRefresh();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases owned objects, detaches from both event sources and unregisters the parameter
        /// set. After this, a new load is needed before rendering again.
        /// </summary>
        private void DisposeResources()
        {
            // First dispose of all objects managed by the assimp scene renderer
            mObjectsHolder.Dispose();

            // Then unhook from system resources
            mSettingsProvider.ParameterSetChanged -= OnSettingsProviderParamValueChangedEventHandler;
            // Null when PrepareRendering never ran or an earlier DisposeResources already cleared
            // it.
            if (mModelRenderingSettings != null)
            {
                mModelRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;
                mSettingsProvider.UnregisterActiveParamSet(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, mModelRenderingSettings.Parameters);
            }

            // Then clear references
            mSceneRenderer = null;
            SceneContext = null;
            mModelRenderingSettings = null;
        }

        /// <summary>
        /// Resets mIsSceneLoaded, so a second call only unhooks the provider event.
        /// </summary>
        public void Dispose()
        {
            mSettingsProvider.ParameterSetChanged -= OnSettingsProviderParamValueChangedEventHandler;
            // Without a loaded scene, DisposeResources has not run, so only the registration made
            // by PrepareRendering has to be removed here. With a scene, DisposeResources handles
            // it.
            if (mModelRenderingSettings != null && !mIsSceneLoaded)
                mSettingsProvider.UnregisterActiveParamSet(ModelRenderingSettingsParams.AssimpRendererParamSetGuid, mModelRenderingSettings.Parameters);
            if (mIsSceneLoaded)
                DisposeResources();
            mIsSceneLoaded = false;
        }
        #endregion
    }
}
