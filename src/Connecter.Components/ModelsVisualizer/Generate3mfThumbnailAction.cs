/*
 * Produces a thumbnail for a 3MF file by first asking the operating system for one, and renders
 * the model itself only when the OS reports ImageNotAvailable. Execute reads the OS thumbnail.
 * GeneratePreview creates a disposable renderer, loads the scene through the viewport that
 * renderer exposes, attaches camera and light controllers, and renders one frame. Every step
 * shares the cancellation token from the params object. Cancellation checks between steps throw
 * OperationCanceledException, which the render step rethrows, while it swallows any other
 * rendering exception.
 */
using Connecter.Components.ModelsVisualizer._3MF;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Media.Imaging;
using FilePath = Connecter.IO.FilePath;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Builds a 3MF thumbnail: the OS thumbnail is used when available, and the model is rendered
    /// only when the OS reports ImageNotAvailable.
    /// </summary>
    internal class Generate3mfThumbnailAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPreviewsFromOSReader mPreviewsFromOSReader;
        private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
        /// <summary>
        /// Holds the file path, the target and original sizes and the cancellation token that every
        /// step of this action reads.
        /// </summary>
        private readonly Generate3mfThumbnailActionParams mParams;

        private CancellationToken Cancellation
        {
            get { return mParams.Cancellation; }
        }

        public Generate3mfThumbnailAction(
            IFileSystem fileSystem,
            IPreviewsFromOSReader previewsFromOSReader,
            IImagePreviewsGenerator imagePreviewsGenerator,
            Generate3mfThumbnailActionParams prms
            )
        {
            this.mFileSystem = fileSystem;
            this.mPreviewsFromOSReader = previewsFromOSReader;
            this.mImagePreviewsGenerator = imagePreviewsGenerator;
            this.mParams = prms;
        }

        public ThumbnailData Execute()
        {
            // Only the largest side of the requested size is passed, so a 256x128 request asks the
            // OS for a 256-pixel thumbnail. The cancellation check that follows stops a cancelled
            // request before any rendering starts.
            var thumbnailFromOs = mPreviewsFromOSReader.GetThumbnailFromOS(mParams.FilePath, mParams.ThumbnailSize.GetLargestSide(), Cancellation);
            Cancellation.ThrowIfCancellationRequested();

            switch (thumbnailFromOs.Status)
            {
                case GetThumbnailStatus.Successful:
                    {
                        // The OS bitmap is reported with the original image size, converted to a
                        // window size, rather than with the thumbnail size.
                        return new ThumbnailData(thumbnailFromOs.Bitmap, mParams.OriginalImageSize.ToSystemWindowSize(), thumbnailFromOs.Status);
                    }

                case GetThumbnailStatus.ImageNotAvailable:
                    {
                        return GeneratePreview();
                    }

                // A failed read is passed back unchanged; only ImageNotAvailable falls back to
                // rendering.
                case GetThumbnailStatus.NotReadableFromFile:
                    {
                        return thumbnailFromOs;
                    }

                // Any other status is returned exactly as the OS reader produced it.
                default:
                    return thumbnailFromOs;
            }
        }
        
        private ThumbnailData GeneratePreview()
        {
            using (var renderer = new _3mfSceneRenderingHelper())
            {
                var modelRenderingSettings = new ModelRenderingSettings();
                // The rendering environment must be initialized before LoadScene, because the
                // loader is given the viewport this renderer exposes.
                renderer.InitializeRenderingEnvironment(this.mParams.ThumbnailSize, modelRenderingSettings);

                Cancellation.ThrowIfCancellationRequested();
                
                var loadedScene = LoadScene(renderer.Viewport);
                Cancellation.ThrowIfCancellationRequested();

                switch (loadedScene.Status)
                {
                    case Load3mfSceneStatus.Successful:
                        // The scene must be set before rendering, since CreateSceneContext reads
                        // its camera, light and bounding box from renderer.Scene.
                        renderer.SetScene(loadedScene.Scene);
                        var renderingResult = this.TryRenderThumbnail(renderer);

                        // The result is null when rendering threw. A non-null bitmap is frozen so
                        // it becomes read-only and can be used from threads other than the one
                        // that created it, as WPF requires for Freezable objects.
                        if (renderingResult?.IsFrozen == false)
                        {
                            renderingResult.Freeze();
                        }

                        return ThumbnailData.ForImage(renderingResult, this.mParams.OriginalImageSize.ToSystemWindowSize());

                    // Both a missing scene and an invalid file end as ImageNotAvailable, without
                    // an exception.
                    case Load3mfSceneStatus.SceneNotAvailable:
                    case Load3mfSceneStatus.Invalid3mfFile:
                        return ThumbnailData.ImageNotAvailable;

                    default:
                        return ThumbnailData.ImageNotAvailable;
                }
            }
        }

        /// <summary>
        /// Returns whatever Render left in the ref argument. Cancellation is rethrown so the caller
        /// stops, while any other exception is swallowed and the bitmap, possibly still null, is
        /// returned.
        /// </summary>
        private BitmapSource TryRenderThumbnail(_3mfSceneRenderingHelper renderer)
        {
            WriteableBitmap bitmap = null;
            try
            {
                this.Cancellation.ThrowIfCancellationRequested();
                var sceneContext = CreateSceneContext(renderer);
                // The bitmap starts null and is filled only through the ref argument.
                renderer.Render(sceneContext, 0, ref bitmap);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
            }

            return bitmap;
        }

        private Load3mfSceneResult LoadScene(Sybelio.Graphics.Viewport viewport)
        {
            var sceneLoader = new _3mfSceneLoader(this.mFileSystem, this.mImagePreviewsGenerator, new Load3mfParams(this.mParams.FilePath, viewport, this.Cancellation));
            return sceneLoader.Run();
        }

        /// <summary>
        /// Builds the context from the scene's camera, main light and bounding box. It then
        /// registers a camera controller and a light controller with the renderer's object holder,
        /// and both are initialized and started here, before TryRenderThumbnail calls Render.
        /// </summary>
        private SceneContext CreateSceneContext(_3mfSceneRenderingHelper renderer)
        {
            var scene = renderer.Scene;
            var boundingBox = renderer.Scene.BoundingBox;
            var sceneContext = new SceneContext(scene.Camera, scene.MainLight, boundingBox, -1.0471975511965976, 0.5235987755982988);
            InitializeCameraController(renderer, sceneContext);
            InitializeLightController(renderer, sceneContext);
            return sceneContext;
        }

        private void InitializeCameraController(_3mfSceneRenderingHelper renderer, SceneContext sceneContext)
        {
            var renderingSettings = renderer.RenderingSettings;
            var objectsHolder = renderer.ObjectsHolder;

            var cameraController = objectsHolder.Add(() => new CameraController());
            cameraController.Initialize(renderingSettings, sceneContext);
            cameraController.Start();
        }

        private void InitializeLightController(_3mfSceneRenderingHelper renderer, SceneContext sceneContext)
        {
            var renderingSettings = renderer.RenderingSettings;
            var objectsHolder = renderer.ObjectsHolder;

            var lightController = objectsHolder.Add(() => new LightController());
            lightController.Initialize(renderingSettings, sceneContext);
            lightController.Start();
        }
    }

    /// <summary>
    /// Every property has a private setter and is assigned only in the constructor, so the values
    /// stay fixed after construction.
    /// </summary>
    internal class Generate3mfThumbnailActionParams
    {
        public FilePath FilePath { get; private set; }
        public Size ThumbnailSize { get; private set; }
        public Size OriginalImageSize { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        public Generate3mfThumbnailActionParams(FilePath filePath, Size thumbnailSize, Size originalImageSize, CancellationToken cancellation)
        {
            this.FilePath = filePath;
            this.ThumbnailSize = thumbnailSize;
            this.OriginalImageSize = originalImageSize;
            this.Cancellation = cancellation;
        }
    }
}
