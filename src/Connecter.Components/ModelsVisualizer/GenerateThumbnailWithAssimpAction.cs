/*
 * Renders a thumbnail for a model file loaded through Assimp. Execute opens an ObjectHolder that
 * takes in the loaded scene and every renderer and controller made for it, and these objects live
 * for the holder's using block. TryLoadScene returns null when loading throws or yields no scene.
 * GenerateThumbnail then creates and initializes the GL renderer, sets up camera and light
 * controllers from one shared SceneContext, and renders a single frame. Execute turns any
 * exception, including cancellation, into ThumbnailData.NotReadable, so callers never see
 * OperationCanceledException from this class.
 */
using Assimp;
using Connecter.Model;
using Sybelio.Graphics;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.Diagnostics;
using Connecter.Components.ModelsVisualizer.Assimp;
using OpenTK.Graphics;
using Connecter.IO;
using sybelio.IO;

using Size = System.Drawing.Size;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GenerateThumbnailWithAssimpAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IImagePreviewsGenerator mImagePreviesGenerator;
        private readonly FilePath mFilePath;
        /// <summary>
        /// Sized to the thumbnail and given to the scene loader, so the loaded scene renders at
        /// thumbnail dimensions.
        /// </summary>
        private readonly Viewport mViewport;        
        /// <summary>
        /// Reported with the image only; it does not affect rendering.
        /// </summary>
        private readonly Size mOriginalImageSize;
        private readonly CancellationToken mCancellation;

        public GenerateThumbnailWithAssimpAction(
            IFileSystem fileSystem,
            IImagePreviewsGenerator imagePreviesGenerator,
            GenerateAssimpSupportedFileImageActionParams prms)
        {
            mFileSystem = fileSystem;
            mImagePreviesGenerator = imagePreviesGenerator;
            mFilePath = prms.FilePath;
            mCancellation = prms.Cancellation;
            mOriginalImageSize = prms.OriginalImageSize;
            mViewport = new Viewport(prms.ThumbnailSize);
        }

        /// <summary>
        /// Yields NotReadable when no scene loads or when anything throws. Otherwise it returns the
        /// rendered image with the original size.
        /// </summary>
        public ThumbnailData Execute()
        {
            ThumbnailData thumbnailData = null;

            try
            {
                using (ObjectHolder objectHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Normal))
                {
                    // The scene is added to the holder inside TryLoadScene, so its lifetime ends
                    // with this using block together with the renderer and controllers.
                    MVScene scene = TryLoadScene(objectHolder);

                    if (scene == null)
                    {
                        thumbnailData = ThumbnailData.NotReadable;
                    }
                    else
                    {
                        BitmapSource imageSource = GenerateThumbnail(objectHolder, scene);
                        thumbnailData = ThumbnailData.ForImage(imageSource,
                            new System.Windows.Size(mOriginalImageSize.Width, mOriginalImageSize.Height));
                    }
                }
            }
            catch (Exception)
            {
                // Catching Exception also catches OperationCanceledException from the
                // ThrowIfCancellationRequested checks, so a cancelled request looks the same as an
                // unreadable file.
                thumbnailData = ThumbnailData.NotReadable;
            }

            return thumbnailData;
        }

        /// <summary>
        /// Any exception from the loader is swallowed and results in null. The scene is registered
        /// with the holder only when the loader reports HasScene.
        /// </summary>
        private MVScene TryLoadScene(ObjectHolder objectHolder)
        {
            MVScene scene = null;

            try
            {
                var sceneLoader = new AssimpSceneLoader(mFileSystem, new AssimpSceneSource(mFilePath), mViewport, AssimpSceneLoadOptions.AssignRenderer,  mCancellation);
                sceneLoader.Run();

                if (sceneLoader.HasScene)
                {
                    scene = sceneLoader.Scene;
                    objectHolder.Add(scene);
                }
            }
            catch (Exception)
            {
            }

            return scene;
        }

        /// <summary>
        /// The renderer is created and initialized before the camera and light are set up.
        /// Cancellation is checked after each stage, before the costly render.
        /// </summary>
        private BitmapSource GenerateThumbnail(ObjectHolder objectHolder, MVScene scene)
        {
            var renderingSettings = new ModelRenderingSettings();
            SceneContext sceneContext = CreateSceneContext(scene);
            SceneRendererGL sceneRenderer = CreateSceneRenderer(renderingSettings, objectHolder, scene);

            mCancellation.ThrowIfCancellationRequested();
            
            InitializeCamera(renderingSettings, sceneContext, objectHolder, scene);
            InitializeLight(renderingSettings, sceneContext, objectHolder, scene);

            mCancellation.ThrowIfCancellationRequested();

            return RenderThumbnail(sceneRenderer, sceneContext);
        }

        private SceneContext CreateSceneContext(MVScene scene)
        {
            // The two trailing angles are -π/3 and π/6 radians, which are -60° and 30°, passed
            // alongside the scene's camera, main light and bounding box.
            return new SceneContext(scene.Camera, scene.MainLight, scene.BoundingBox, -Math.PI / 3, Math.PI / 6);
        }

        private SceneRendererGL CreateSceneRenderer(IModelRenderingSettings renderingSettings, ObjectHolder objectHolder, MVScene scene)
        {
            // Created through objectHolder.Add, which returns the new renderer and keeps it owned
            // by the holder for the whole using block in Execute.
            SceneRendererGL sceneRenderer = objectHolder.Add(() => new SceneRendererGL(
                mFileSystem, mImagePreviesGenerator, renderingSettings, scene));

            sceneRenderer.Initialize();
            return sceneRenderer;
        }

        private void InitializeCamera(
            IModelRenderingSettings renderingSettings,
            SceneContext sceneContext,
            ObjectHolder objectHolder, 
            MVScene scene)
        {
            // The field of view is set to 45 before the controller initializes from the scene
            // context, so the camera setup uses this value.
            scene.Camera.FieldOfview = 45.0f;
            // Start is called right after Initialize with the same settings and context that the
            // light controller receives.
            CameraController cameraController = objectHolder.Add(() => new CameraController());
            cameraController.Initialize(renderingSettings, sceneContext);
            cameraController.Start();
        }

        private void InitializeLight(
            IModelRenderingSettings renderingSettings,
            SceneContext sceneContext,
            ObjectHolder objectHolder,
            MVScene scene)
        {
            // The ambient colour is set on the main light before the light controller is
            // initialized and started.
            scene.MainLight.ColorAmbient = DefaultModelRenderingSettings.AmbientColor.ToOpenTKColor();
            LightController lightController = objectHolder.Add(() => new LightController());
            lightController.Initialize(renderingSettings, sceneContext);
            lightController.Start();
        }

        /// <summary>
        /// Renders frame 0 into a bitmap that RenderFrame supplies through its ref parameter.
        /// </summary>
        private BitmapSource RenderThumbnail(SceneRendererGL sceneRenderer, SceneContext sceneContext)
        {
            WriteableBitmap renderedBitmap = null;
            sceneRenderer.RenderFrame(sceneContext, 0, ref renderedBitmap);

            // Checked after the render and before freezing, so a cancellation during rendering
            // still discards the result.
            mCancellation.ThrowIfCancellationRequested();

            // Frozen so the bitmap can leave the rendering thread.
            if (! renderedBitmap.IsFrozen)
                renderedBitmap.Freeze();

            return renderedBitmap;
        }
    }

    /// <summary>
    /// Immutable bundle of inputs; every property is set only by the constructor.
    /// </summary>
    internal class GenerateAssimpSupportedFileImageActionParams
    {
        public FilePath FilePath { get; private set; }
        public CancellationToken Cancellation { get; private set; }
        public Size ThumbnailSize { get; private set; }
        public Size OriginalImageSize { get; private set; }

        public GenerateAssimpSupportedFileImageActionParams(FilePath filePath, Size thumbnailSize, Size originalImageSize, CancellationToken cancellation)
        {
            FilePath = filePath;
            ThumbnailSize = thumbnailSize;
            OriginalImageSize = originalImageSize;
            Cancellation = cancellation;
        }
    }
}
