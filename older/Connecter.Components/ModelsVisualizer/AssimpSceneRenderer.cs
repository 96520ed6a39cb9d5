/*
 * Drives a model preview: it loads a scene, keeps a preview generation context in step with the
 * user's rendering settings, and renders frames into WPF bitmaps. PrepareRendering must run first,
 * because it stores the viewport and settings that LoadSceneAsync reads. LoadSceneAsync then swaps
 * in the loaded generator and builds the context from the settings plus the loaded camera and
 * light. After that, each settings change updates the context and raises RequiresRefresh so the
 * owner renders again. UnloadScene saves the settings back and drops the generator and context.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.ModelsVisualizer;
using FilePreviewGeneratorLibrary;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using sybelio.Diagnostics;

namespace Connecter.Model.ModelsVisualizer
{
    /// <summary>
    /// An implementation of <see cref="ISceneRenderer"/> which uses Assimp for loading and FilePreviewGenerator for rendering
    /// </summary>
    internal class AssimpSceneRenderer : ISceneRenderer
    {
        /// <summary>
        /// An event which signales that the current scene has to be rendered again (due to a property change in the rendering settings)
        /// </summary>
        public event EventHandler RequiresRefresh;

        /// <summary>
        /// An event that gets rasied when a new notification shall be displayed
        /// </summary>
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;

        /// <summary>
        /// An event that gets raised when the notification shall be hidden
        /// </summary>
        public event EventHandler HideNotification;

        #region Constructor/IDisposable
        /// <summary>
        /// Initializes a new instance of the <see cref="AssimpSceneRenderer"/> class.
        /// </summary>
        /// <param name="filePath">The file path of the scene to render</param>
        public AssimpSceneRenderer(FilePath filePath)
        {
            // The generator created here is replaced by the loaded one in LoadSceneAsync.
            mFilePath = filePath;
            mPreviewGenerator = new FilePreviewGenerator();
        }
        #endregion

        #region Public Functions
        public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings, IModelVisualizerSettingsProvider settingsProvider)
        {
            mViewport = new Viewport(viewportSize);
            mSettingsProvider = settingsProvider;
            mModelRenderingSettings = renderingSettings;
            // Stored settings are loaded before the handler is attached, so loading them triggers
            // no refresh.
            mSettingsProvider.LoadRenderingSettings(mModelRenderingSettings);
            mModelRenderingSettings.SupportsAmbientColor = true;
            mModelRenderingSettings.SupportsShadingModes = true;
            // The subscription stays after UnloadScene, but the handler ignores changes while no
            // scene is loaded.
            mModelRenderingSettings.PropertyChanged += OnRenderingSettingsChangedEventHandler;
        }

        public async Task<SceneContext> LoadSceneAsync(CancellationToken cancellation)
        {
            // Load Scene
            AssimpSceneLoader Loader = new AssimpSceneLoader();
            SceneLoadResult LoadResult = await Loader.LoadSceneAsync(mFilePath, cancellation);
            if (!LoadResult.HasScene)
            {
                // A failed load reaches the awaiting caller as an exception, not as a result
                // value.
                throw new Exception("Scene not found");
            }
            mIsSceneLoaded = true;
            mPreviewGenerator = LoadResult.PreviewGenerator;
            // Setul rendering environement
            RenderingEnvironmentSetupResult RenderingEnvironmentSetupResult = mPreviewGenerator.SetupRenderingEnvironment(mViewport.Size);
            TexturesLoadResult TexturesLoadResult = RenderingEnvironmentSetupResult.TexturesLoadResult;
            // Texture failures do not stop loading; they are only logged, on a background task,
            // and loading continues.
            if (TexturesLoadResult.HasTextures && TexturesLoadResult.Exceptions.Any())
            {
                Action LogExceptions = delegate
                {
                    foreach (var Exception in TexturesLoadResult.Exceptions)
                    {
                        Log.Error(Exception, "Error while loading textures");
                    }
                };
                Task.Run(LogExceptions);
            }
            // Update the preview context
            mPreviewGenerationContext = mModelRenderingSettings.CreateContext();
            mPreviewGenerationContext.ActiveCamera = LoadResult.Camera;
            mPreviewGenerationContext.ActiveLight = LoadResult.Light;
            mPreviewGenerationContext.ActiveCamera.FieldOfview = mModelRenderingSettings.CameraFOV;
            mPreviewGenerationContext.ActiveLight.ColorAmbient = mModelRenderingSettings.AmbientColor.ToOpenTKColor();
            LoadResult.Camera.AspectRatio = mViewport.Width / mViewport.Height;
            SceneContext SceneContext = new SceneContext(mViewport, LoadResult.Camera, LoadResult.Light, mPreviewGenerator.Scene.GetSceneBoundingBox(), -1.0471975511965976, 0.5235987755982988);
            return SceneContext;
        }

        public void Render(ref WriteableBitmap frame)
        {
            // Draws the scene with the current context into the caller's bitmap; the ref lets the
            // generator replace it.
            mPreviewGenerator.GeneratePreview(mPreviewGenerationContext, ref frame);
        }

        public BitmapSource RenderPreview()
        {
            // A new 96-DPI BGRA bitmap of the viewport's size, used for a single preview frame.
            WriteableBitmap Frame = new WriteableBitmap(mViewport.Size.Width, mViewport.Size.Height, 96.0, 96.0, PixelFormats.Bgra32, null);
            Render(ref Frame);
            return Frame;
        }

        public void UnloadScene()
        {
            // Only a loaded scene is unloaded and only then are settings saved, so a call before
            // loading or a second call does nothing.
            if (mPreviewGenerator != null && mPreviewGenerator.Scene != null)
            {
                mSettingsProvider.SaveRenderingSettings(mModelRenderingSettings);
                mPreviewGenerationContext = null;
                mIsSceneLoaded = false;
                mPreviewGenerator.UnloadScene();
                mPreviewGenerator = null;
            }
        }

        #endregion

        #region private Members

        private FilePreviewGenerator mPreviewGenerator;
        private PreviewGenerationContext mPreviewGenerationContext;
        private ModelRenderingSettings mModelRenderingSettings;
        private IModelVisualizerSettingsProvider mSettingsProvider;
        private readonly FilePath mFilePath;
        private bool mIsSceneLoaded;
        #endregion

        #region private Functions
        /// <summary>
        /// Copies every user-facing setting into the context; the settings-change handler calls it
        /// after each change.
        /// </summary>
        private void UpdatePreviewGenerationContext()
        {
            mPreviewGenerationContext.WireframeColor = mModelRenderingSettings.WireframeColor.ToOpenTKColor();
            mPreviewGenerationContext.BackgroundColor = mModelRenderingSettings.BackgroundColor.ToOpenTKColor();
            mPreviewGenerationContext.RenderMode = mModelRenderingSettings.ShadingMode.ToRenderMode();
            mPreviewGenerationContext.ActiveCamera.FieldOfview = mModelRenderingSettings.CameraFOV;
            mPreviewGenerationContext.ActiveLight.ColorAmbient =  mModelRenderingSettings.AmbientColor.ToOpenTKColor();
        }

        private void RaiseRequiresRefresh()
        {
            if (RequiresRefresh != null)
            {
                RequiresRefresh(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event Handler
        private void OnRenderingSettingsChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!mIsSceneLoaded)
            {
                return;
            }

            // Clears any earlier model rebuild request before deciding whether this change needs one.
            mPreviewGenerationContext.RendererInvalidateFlags = RendererFlagsInvalidate.None;

            // Only a wireframe colour change can request a rebuild; every other property just
            // updates the context.
            if (e.PropertyName == nameof(mModelRenderingSettings.WireframeColor))
            {
                if (mModelRenderingSettings.ShadingMode == ShadingMode.Wireframe)
                {
                    // The wireframe colour is baked into the model's display list, so the model is
                    // rebuilt, which matters only while wireframe shading is showing that colour.
                    mPreviewGenerationContext.RendererInvalidateFlags = RendererFlagsInvalidate.RebuildModel;
                }
            }

            // Runs for every property name, then asks the owner to render again.
            UpdatePreviewGenerationContext();
            RaiseRequiresRefresh();
        }
        #endregion

        /// <summary>
        /// Set by PrepareRendering; its size drives the render target, the preview bitmap and the
        /// camera's aspect ratio.
        /// </summary>
        private Viewport mViewport;
    }
}
