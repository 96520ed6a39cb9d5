/*
 * Wraps a PBR renderer so that it can load, render and preview a glTF file, and keeps its
 * environment map in step with the rendering settings. PrepareRendering must run first, because it
 * sets the viewport and the settings that LoadScene and LoadSceneAsync use. Loading creates the
 * renderer and runs the loader, then subscribes to settings changes. From then on, parameter edits
 * are mirrored to and from the settings provider and trigger environment-map reloads or refreshes.
 * Every owned object goes into one ObjectHolder, which Dispose tears down after removing the event
 * subscriptions.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Sybelio.Graphics;
using sybelio.IO;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using PBRDefaultRenderingSettings = Connecter.Components.ModelsVisualizer.PBR.PBRDefaultRenderingSettings;
    internal class GLTFSceneRenderer : ISceneRenderer, IDisposable
    {
        public SceneContext SceneContext { get; private set; }

        public AnimationInfo AnimationInfo { get; private set; }

        public ISceneState SceneState => null;

        public event EventHandler RequiresRefresh;
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;
        public event EventHandler LongRunningOperationStarted;
        public event EventHandler LongRunningOperationFinished;

        #region Private fields

        private readonly IFileSystem mFileSystem;
        private readonly IDispatcher mDispatcher;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;
        /// <summary>
        /// Owns the settings manager, each renderer and each loaded scene, and disposes them
        /// together with ObjectHolderDisposeSequenceMode.Reverse.
        /// </summary>
        private readonly ObjectHolder mObjectsHolder;
        private readonly PBRRenderingSettingsManager mRenderingSettingsManager;
        private GltfPbrSceneRenderer mSceneRenderer;
        private readonly FilePath mFilePath;
        private Viewport mViewport;
        private ModelRenderingSettings mRenderingSettings;
        /// <summary>
        /// Set only after a successful load, and checked by the HDR load-mode handler so that
        /// changes arriving before a scene exists are ignored.
        /// </summary>
        private bool mIsSceneLoaded;
        private GltfScene mScene;
        /// <summary>
        /// Dirty flag, set when a persistable parameter changes and cleared by SaveSettings, so
        /// that saves happen only after real edits.
        /// </summary>
        private bool mHasChangedInSettings;
        /// <summary>
        /// Shared by both parameter-sync handlers, so that provider-to-settings and
        /// settings-to-provider propagation run through the same guard.
        /// </summary>
        private readonly EventCascadeGuard mSyncParametersGuard = new EventCascadeGuard();

        #endregion

        #region Constructors

        public GLTFSceneRenderer(IFileSystem fileSystem, IDispatcher dispatcher, IModelVisualizerSettingsProvider settingsProvider, FilePath filePath)
        {
            mFileSystem = fileSystem;
            mDispatcher = dispatcher;
            mFilePath = filePath;
            mObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
            AnimationInfo = AnimationInfo.None;
            mSettingsProvider = settingsProvider;
            // The settings manager is created through the holder, so it is disposed with the other
            // owned objects and needs no separate cleanup.
            mRenderingSettingsManager = mObjectsHolder.Add(() => new PBRRenderingSettingsManager(fileSystem, settingsProvider, ModelRenderingSettingsParams.GltfRendererParamSetGuid, DefaultModelRenderingSettings.BackgroundColor));
        }

        #endregion Constructors 

        #region Public methods

        public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings)
        {
            // Both fields are read later by BeginSceneLoad and the loader, so calling LoadScene
            // before this leaves them unset.
            mViewport = new Viewport(viewportSize);
            mRenderingSettings = renderingSettings;
            // Default environment values are registered on the parameters before the manager is
            // initialized with them and loads stored settings.
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.EnvironmentRotationParamDescriptor, 0f);
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.EnvironmentTypeDescriptor, EnvironmentType.BuildIn);
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.CustomEnvironmentMapFilePathDescriptor, null);
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.ShowEnvironmentParamDescriptor, false);
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.EnvironmentRotationParamDescriptor, 0f);
            renderingSettings.Parameters.Add(ModelRenderingSettingsParams.BuiltInEnvironmentTypeDescriptor, BuildInEnvironmentType.Studio);
            mRenderingSettingsManager.Initialize(renderingSettings);
            mRenderingSettingsManager.LoadSettings();
        }

        public LoadSceneVisualizerResult LoadScene(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            BeginSceneLoad();
            // Cancellation is passed only to the loader; the renderer that BeginSceneLoad has just
            // created is not covered by it.
            var sceneLoader = new GltfSceneLoader(mFileSystem, new GltfSceneLoadParams(mFilePath, mViewport, cancellation));
            var sceneLoadResult = sceneLoader.Run();
            FinalizeSceneLoad(sceneLoader, sceneLoadResult);
            return LoadSceneVisualizerResult.WithoutWarnings();
        }

        public async Task<LoadSceneVisualizerResult> LoadSceneAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            BeginSceneLoad();
            var sceneLoader = new GltfSceneLoader(mFileSystem, new GltfSceneLoadParams(mFilePath, mViewport, cancellation));
            var sceneLoadResult = await sceneLoader.RunAsync();
            FinalizeSceneLoad(sceneLoader, sceneLoadResult);
            return LoadSceneVisualizerResult.WithoutWarnings();
        }

        /// <summary>
        /// Relies on BeginSceneLoad having assigned mSceneRenderer, so it can only be called after
        /// a load has started.
        /// </summary>
        public void Render(int timeValue, ref WriteableBitmap image)
        {
            mSceneRenderer.Render(timeValue, ref image);
        }

        public BitmapSource RenderPreview(int timeValue, Size previewSize)
        {
            // A separate viewport of the preview size is used here, so the main viewport kept in
            // mViewport stays unchanged.
            var viewport = new Viewport(previewSize);
            // The bitmap is 96 DPI Bgra32, sized to the viewport; a 128x128 preview, for example,
            // yields a 128x128 image.
            var thumbnail = new WriteableBitmap(viewport.Size.Width, viewport.Size.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
            mSceneRenderer.Render(timeValue, ref thumbnail, viewport);
            return thumbnail;
        }

        public bool EnterAnimationMode()
        {
            // This renderer has no animation mode, so callers always get false and
            // ExitAnimationMode does nothing.
            return false;
        }

        public void ExitAnimationMode()
        {
        }

        public void SaveSettings()
        {
            if (mHasChangedInSettings)
            {
                mRenderingSettingsManager.SaveSettings();
                mHasChangedInSettings = false;
            }
        }

        #endregion Public methods

        #region Private methods

        private HDRData LoadHDR()
        {
            // The path comes from the settings manager; if HDRLoader does not accept its
            // extension, the studio environment map is loaded instead.
            var hdrFilePath = GetHDRFilePath();
            if (HDRLoader.CanLoad(hdrFilePath.FileExtension))
            {
                return HDRLoader.Load(mFileSystem, hdrFilePath);
            }
            return HDRLoader.Load(mFileSystem, PBRDefaultRenderingSettings.StudioEnvironmentMapFilePath);
        }

        private FilePath GetHDRFilePath()
        {
            return mRenderingSettingsManager.GetHDRFilePath();
        }

        private void BeginSceneLoad()
        {
            try
            {
                // The renderer is built with the HDR data already loaded and is then sized to the
                // main viewport before any scene is attached.
                mSceneRenderer = mObjectsHolder.Add(() => new GltfPbrSceneRenderer(mFileSystem, LoadHDR(), mRenderingSettings));
                mSceneRenderer.InitializeRenderingEnvironment(mViewport.Size);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void FinalizeSceneLoad(GltfSceneLoader sceneLoader, GltfSceneLoadResult sceneLoadResult)
        {
            // A failed load surfaces as a UserException carrying the loader's message, and nothing
            // below, including the event subscriptions, happens.
            if (sceneLoadResult.HasFailed)
            {
                throw new UserException(sceneLoadResult.ErrorMessage);
            }

            AnimationInfo = sceneLoader.AnimationInfo;
            mScene = sceneLoader.Scene;
            mObjectsHolder.Add(mScene);

            mIsSceneLoaded = true;
            // The scene context has to exist before SetScene, which receives it together with the
            // scene.
            CreateSceneContext();
            mSceneRenderer.SetScene(mScene, SceneContext);
            // Subscriptions start only after a successful load, so no settings change can reach
            // handlers that depend on mSceneRenderer and mScene before then.
            mSettingsProvider.HdrLoadModeChanged += OnSettingsProviderHdrLoadModeChangedEventHandler;
            mSettingsProvider.ParameterSetChanged += OnSettingsProviderParamValueChangedEventHandler;
            mRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;
        }

        private void ReloadEnvironmentMap()
        {
            // Environment types other than BuildIn and Custom leave the current map in place.
            switch (ModelRenderingSettingsParams.EnvironmentType(mRenderingSettings))
            {
                case EnvironmentType.BuildIn:
                    LoadBuildInEnvironmentMap();
                    break;
                case EnvironmentType.Custom:
                    LoadEnvironmentMap(GetHDRFilePath());
                    break;
            }
        }

        private void LoadEnvironmentMap(FilePath hDRFilePath)
        {
            // Started and Finished bracket the load in try/finally, so Finished is raised even
            // when the load throws, while RequiresRefresh is raised only on success.
            RaiseLongRunningOperationStarted();
            try
            {
                mSceneRenderer.LoadEnvironmentMap(hDRFilePath);
                RaiseRequiresRefresh();
            }
            finally
            {
                RaiseLongRunningOperationFinished();
            }
        }

        private void LoadBuildInEnvironmentMap()
        {
            var buildInEnvironmentType = ModelRenderingSettingsParams.BuildInEnvironmentType(mRenderingSettings);
            LoadEnvironmentMap(PBRDefaultRenderingSettings.GetEnvironmentMapFilePath(buildInEnvironmentType));
        }

        private void CreateSceneContext()
        {
            var sceneBB = mScene.BoundingBox;
            // Builds the context from the scene's camera, main light and bounding box, plus the
            // two fixed angles -π/3 and π/6.
            SceneContext = new SceneContext(mScene.Camera, mScene.MainLight, sceneBB, -Math.PI / 3, Math.PI / 6);
        }

        private void RaiseRequiresRefresh()
        {
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseLongRunningOperationStarted()
        {
            LongRunningOperationStarted?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseLongRunningOperationFinished()
        {
            LongRunningOperationFinished?.Invoke(this, EventArgs.Empty);
        }

        #endregion Private methods

        #region Settings provider related methods

        private void OnSettingsProviderHdrLoadModeChangedEventHandler(object sender, EventArgs e)
        {
            if (!mIsSceneLoaded)
            {
                return;
            }

            // Reloading is marshalled through the dispatcher, so the map change runs on the
            // dispatcher's thread rather than on the thread that raised the event.
            mDispatcher.Invoke(() => ReloadEnvironmentMap());
        }

        private void OnSettingsProviderParamValueChangedEventHandler(object sender, ParameterSetChangedEventArgs e)
        {
            // Only changes for this renderer's parameter set are applied; changes to other sets
            // are ignored.
            if (mRenderingSettingsManager.RenderingSettingsParamSetGuid == e.ParamSetGuid)
            {
                mSyncParametersGuard.GuardAndActivateAsync(async () =>
                {
                    // Writing the value raises ParamValueChanged on the local parameters, and that
                    // handler routes its provider notification through the same guard.
                    await mDispatcher.InvokeAsync(() => mRenderingSettings.Parameters.SetValue(e.ParamValueChangedEventArgs.ParamDescriptor,
                        e.ParamValueChangedEventArgs.NewValue)).ConfigureAwait(false);
                });
            }
        }

        private void OnRenderingSettingsParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            mSyncParametersGuard.GuardAndActivate(() =>
            {
                // Only persistable parameters mark the settings dirty; the others are still
                // forwarded to the provider.
                if (e.ParamDescriptor.IsParamPersistable)
                {
                    mHasChangedInSettings = true;
                }
                mSettingsProvider.OnRenderingSettingsParamValueChanged(mRenderingSettingsManager.RenderingSettingsParamSetGuid, e);
            });

            // If the custom path changes while the type is not Custom, the type is switched to
            // Custom instead of loading directly. If that raises ParamValueChanged again, the
            // environment-type branch below then loads the stored custom path.
            if (ModelRenderingSettingsParams.IsCustomEnvironmentMapFilePath(e.ParamDescriptor))
            {
                if (ModelRenderingSettingsParams.EnvironmentType(mRenderingSettings) == EnvironmentType.Custom)
                {
                    var filePath = e.NewFilePath();
                    // An empty or null path is skipped, so clearing the path keeps the current
                    // map.
                    if (filePath.IsNotNullOrEmpty())
                    {
                        LoadEnvironmentMap(filePath);
                    }
                }
                else
                {
                    mDispatcher.Invoke(() => ModelRenderingSettingsParams.SetEnvironmentType(mRenderingSettings, EnvironmentType.Custom));
                }
            }
            else if (ModelRenderingSettingsParams.IsEnvironmentType(e.ParamDescriptor))
            {
                if (ModelRenderingSettingsParams.EnvironmentType(mRenderingSettings) == EnvironmentType.Custom)
                {
                    var filePath = ModelRenderingSettingsParams.CustomEnvironmentMapFilePath(mRenderingSettings);
                    if (filePath.IsNotNullOrEmpty())
                    {
                        LoadEnvironmentMap(filePath);
                    }
                }
                else
                {
                    // Any non-Custom type here goes through the built-in loader, which picks the
                    // file from the built-in environment type.
                    LoadBuildInEnvironmentMap();
                }
            }
            else if (ModelRenderingSettingsParams.IsBuiltInEnvironmentType(e.ParamDescriptor))
            {
                // Choosing a built-in environment while Custom is active switches the type to
                // BuildIn, which then leads through the environment-type branch to the built-in
                // map.
                if (ModelRenderingSettingsParams.EnvironmentType(mRenderingSettings) == EnvironmentType.BuildIn)
                {
                    mDispatcher.Invoke(() => LoadBuildInEnvironmentMap());
                }
                else
                {
                    mDispatcher.Invoke(() => ModelRenderingSettingsParams.SetEnvironmentType(mRenderingSettings, EnvironmentType.BuildIn));
                }
            }
            else
            {
                // Parameters with no environment role only need a redraw; the branches above get
                // their refresh from LoadEnvironmentMap.
                RaiseRequiresRefresh();
            }
        }

        #endregion Settings provider related methods

        #region Disposing

        public void Dispose()
        {
            // The check covers disposal before PrepareRendering, when there are no settings to
            // unsubscribe from.
            if (mRenderingSettings != null)
            {
                mRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;
            }
            mSettingsProvider.HdrLoadModeChanged -= OnSettingsProviderHdrLoadModeChangedEventHandler;
            mSettingsProvider.ParameterSetChanged -= OnSettingsProviderParamValueChangedEventHandler;
            // Disposing the holder releases the scenes, renderers and settings manager that it
            // collected during construction and loading.
            mObjectsHolder.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion Disposing
    }
}
