/*
 * Loads a model file into a scene, builds a GL renderer for it, and renders frames or square
 * previews while keeping the scene's camera and light in step with the rendering settings. Callers
 * run PrepareRendering first, which sets the viewport, loads the stored settings and subscribes to
 * their change events. Next comes LoadScene or LoadSceneAsync, then Render or RenderPreview, and
 * finally Dispose. The loaded scene and the renderer are both registered in an ObjectHolder set to
 * a reverse dispose sequence, and DisposeResources releases them together. A general settings
 * change updates the camera field of view and the ambient light, while the ShowGrid parameter
 * toggles the grid; both raise RequiresRefresh.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using sybelio.Diagnostics;
    using Sybelio.Graphics;

    internal class AssimpSceneRenderer : ISceneRenderer, IDisposable
    {
        /// <summary>
        /// Width and height in pixels of the square preview image.
        /// </summary>
        private const int PreviewImageSize = 800;

        private SceneRendererGL mSceneRenderer;
        private ModelRenderingSettings mModelRenderingSettings;
        private IModelVisualizerSettingsProvider mSettingsProvider;
        private readonly ObjectHolder mObjectsHolder;
        private readonly ModelVisualizerMode mMode;
        private readonly Connecter.IO.FilePath mFilePath;
        /// <summary>
        /// Set only after a scene has loaded. It decides whether Dispose saves settings and whether
        /// settings changes are applied.
        /// </summary>
        private bool mIsSceneLoaded;
        private Viewport mViewport;

        public event EventHandler RequiresRefresh;
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;

        public AssimpSceneRenderer(IModelVisualizerSettingsProvider settingsProvider, ModelVisualizerMode mode, Connecter.IO.FilePath filePath)
        {
            this.mMode = mode;
            this.mFilePath = filePath;
            this.mSettingsProvider = settingsProvider;
            // Starts at AnimationInfo.None, so callers always get a value, even for a scene
            // without animation.
            this.AnimationInfo = AnimationInfo.None;

            this.mObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        }

        public SceneContext SceneContext { get; private set; }

        public AnimationInfo AnimationInfo { get; private set; }

        public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings)
        {
            this.mViewport = new Viewport(viewportSize);
            this.mModelRenderingSettings = renderingSettings;

            // Stored settings are loaded into the passed object first, so the support flags and
            // the parameter set assigned after this override anything loaded.
            this.mSettingsProvider.LoadRenderingSettings(this.mModelRenderingSettings);
            this.mModelRenderingSettings.SupportsAmbientColor = true;
            this.mModelRenderingSettings.SupportsShadingModes = true;

            // Replaces the parameter set with one that holds only ShowGrid, defaulting to false.
            this.mModelRenderingSettings.Parameters = new ParameterSet(new System.Collections.Generic.KeyValuePair<ParameterDescriptor, object>(AssimpRenderingSettingsParams.ShowGridParamDescriptor, false));

            // DisposeResources removes both subscriptions. Both load methods read mViewport, and
            // the steps they call use the settings object, so PrepareRendering must run before
            // either load.
            this.mModelRenderingSettings.PropertyChanged += this.OnRenderingSettingsChangedEventHandler;
            this.mModelRenderingSettings.Parameters.ParamValueChanged += this.OnParamValueChangedEventHandler;
        }

        public void LoadScene(CancellationToken cancellation)
        {
            // On any failure, including cancellation or a missing scene, resources are released
            // and the exception is rethrown with a bare throw, which keeps its stack trace.
            try
            {
                var sceneLoader = new AssimpSceneLoader(this.mFilePath, this.mViewport, this.mMode, cancellation);
                sceneLoader.Run();

                this.FinalizeSceneLoad(sceneLoader);
            }
            catch (Exception)
            {
                this.mIsSceneLoaded = false;
                this.DisposeResources();
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps as FinalizeSceneLoad with awaited calls. Only the missing-scene
        /// case calls DisposeResources before throwing; any other exception propagates directly.
        /// </summary>
        public async Task LoadSceneAsync(CancellationToken cancellation)
        {
            var sceneLoader = new AssimpSceneLoader(this.mFilePath, this.mViewport, this.mMode, cancellation);
            await sceneLoader.RunAsync();

            if (!sceneLoader.HasScene)
            {
                this.DisposeResources();
                throw new UserException("Scene not available");
            }

            this.mIsSceneLoaded = true;

            var scene = sceneLoader.Scene;
            this.mObjectsHolder.Add(scene);
            this.CreateSceneContext(scene);
            this.UpdateSceneContextFromSettings();
            await this.CreateRendererAsync(scene);
            this.LoadAnimation(scene);
        }

        /// <summary>
        /// The order matters. The scene context must exist before UpdateSceneContextFromSettings
        /// writes to its camera and light. The scene is added to the holder before the renderer is
        /// created, so both are owned for disposal.
        /// </summary>
        private void FinalizeSceneLoad(AssimpSceneLoader sceneLoader)
        {
            if (!sceneLoader.HasScene)
            {
                throw new UserException("Scene not available");
            }

            this.mIsSceneLoaded = true;

            var scene = sceneLoader.Scene;
            this.mObjectsHolder.Add(scene);
            this.CreateSceneContext(scene);
            this.UpdateSceneContextFromSettings();
            this.CreateRenderer(scene);
            this.LoadAnimation(scene);
        }

        private void CreateSceneContext(MVScene scene)
        {
            // Initial orbit angles for the camera: -60 degrees horizontal and 30 degrees vertical.
            const double CameraHorizontalRotationAngle = -Math.PI / 3;
            const double CameraVerticalRotationAngle = Math.PI / 6;
            this.SceneContext = new SceneContext(scene.Camera, scene.Light, scene.BoundingBox, CameraHorizontalRotationAngle, CameraVerticalRotationAngle);
        }

        private async Task CreateRendererAsync(MVScene scene)
        {
            RenderingEnvironmentSetupResult setupResult;
            // The factory overload of Add creates the renderer and registers it with the holder,
            // which releases it together with the scene.
            this.mSceneRenderer = this.mObjectsHolder.Add(() => new SceneRendererGL(this.mModelRenderingSettings, scene, this.mMode));
            setupResult = await this.mSceneRenderer.InitializeAsync();
            var texturesLoadResult = setupResult.TexturesLoadResult;
            // Texture load errors do not fail the load. They are logged on a thread-pool task that
            // is never awaited, so logging runs in the background.
            if (texturesLoadResult.HasTextures && texturesLoadResult.Exceptions.Any())
            {
                Task.Run(
                    () =>
                    {
                        foreach (var ex in texturesLoadResult.Exceptions)
                        {
                            Log.Error(ex, "Error while loading textures");
                        }
                    });
            }
        }

        private void CreateRenderer(MVScene scene)
        {
            RenderingEnvironmentSetupResult setupResult;
            this.mSceneRenderer = this.mObjectsHolder.Add(() => new SceneRendererGL(this.mModelRenderingSettings, scene, this.mMode));
            setupResult = this.mSceneRenderer.Initialize();
            var texturesLoadResult = setupResult.TexturesLoadResult;
            if (texturesLoadResult.HasTextures && texturesLoadResult.Exceptions.Any())
            {
                Task.Run(
                    () =>
                    {
                        foreach (var ex in texturesLoadResult.Exceptions)
                        {
                            Log.Error(ex, "Error while loading textures");
                        }
                    });
            }
        }

        private void LoadAnimation(MVScene scene)
        {
            // Only the first animation is exposed. A scene with no animations leaves AnimationInfo
            // as it was, which is None after construction.
            var animation = scene.Animations.FirstOrDefault();
            if (animation != null)
            {
                this.AnimationInfo = new AnimationInfo(animation.Name, animation.DurationInTicks, animation.TicksPerSecond);
            }
        }

        private void UpdateSceneContextFromSettings()
        {
            this.SceneContext.ActiveCamera.FieldOfview = this.mModelRenderingSettings.CameraFOV;
            // Copies the camera field of view and the ambient color, converted to OpenTK, from the
            // settings into the active camera and light.
            this.SceneContext.ActiveLight.ColorAmbient = OpenTK.Graphics.Color4Extensions.ToOpenTKColor(this.mModelRenderingSettings.AmbientColor);
        }

        /// <summary>
        /// Needs a completed load: mSceneRenderer is null before loading and after
        /// DisposeResources.
        /// </summary>
        public void Render(int timeValue, ref WriteableBitmap frame)
        {
            this.mSceneRenderer.RenderFrame(this.SceneContext, timeValue, ref frame);
        }

        public void Dispose()
        {
            // Settings are saved only when a scene was loaded. A failed LoadScene has already
            // released resources and left the flag false, and a second Dispose does nothing
            // because the flag is cleared.
            if (this.mIsSceneLoaded)
            {
                this.mSettingsProvider.SaveRenderingSettings(this.mModelRenderingSettings);
                this.DisposeResources();
            }

            this.mIsSceneLoaded = false;
        }

        public BitmapSource RenderPreview(int timeValue)
        {
            return this.mSceneRenderer.RenderPreview(this.SceneContext, timeValue, new Size(PreviewImageSize, PreviewImageSize));
        }

        private void RaiseRequiresRefresh()
        {
            if (this.RequiresRefresh != null)
            {
                this.RequiresRefresh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Must run at most once per PrepareRendering: it reads mModelRenderingSettings to
        /// unsubscribe and then sets it to null.
        /// </summary>
        private void DisposeResources()
        {
            this.mObjectsHolder.Dispose();

            this.mModelRenderingSettings.PropertyChanged -= this.OnRenderingSettingsChangedEventHandler;
            this.mModelRenderingSettings.Parameters.ParamValueChanged -= this.OnParamValueChangedEventHandler;
            this.mSceneRenderer = null;
            this.SceneContext = null;
            this.mModelRenderingSettings = null;
        }

        private void OnParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            // Matches by reference against the shared static descriptor; all other parameters are
            // ignored.
            if (e.ParamDescriptor == AssimpRenderingSettingsParams.ShowGridParamDescriptor)
            {
                this.mSceneRenderer.ShowGrid = e.NewValueAs<bool>();
                this.RaiseRequiresRefresh();
            }
        }

        private void OnRenderingSettingsChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Settings can change before a scene exists or after disposal, when SceneContext is
            // null, so the update is skipped in those cases.
            if (!this.mIsSceneLoaded)
            {
                return;
            }

            this.UpdateSceneContextFromSettings();
            this.RaiseRequiresRefresh();
        }
    }

    internal static class AssimpRenderingSettingsParams
    {
        public static readonly Connecter.ParameterDescriptor ShowGridParamDescriptor =
            new Connecter.ParameterDescriptor("ShowGrid", "Show Grid", Connecter.ParamType.Bool, Connecter.ParamUIMode.Advanced, Connecter.ParamUIControlType.Checkbox);
    }
}
