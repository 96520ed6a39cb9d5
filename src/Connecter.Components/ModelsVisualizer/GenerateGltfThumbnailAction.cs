/*
 * Renders a thumbnail image of a glTF file off screen. Execute reads the glTF metadata first. It
 * rejects the file as not readable if that read fails or if GltfValidator names an extension the
 * file uses. Otherwise TryRenderThumbnail builds a PBR scene renderer lit by the studio HDR
 * environment map and loads the scene. It then attaches camera and light controllers and renders a
 * single frame into a bitmap. Every renderer, scene and controller created along the way goes into
 * an ObjectHolder that disposes them in reverse order. Cancellation is checked between the steps
 * and passes through to the caller, while any other rendering failure ends as NotReadable.
 */
using System.Drawing;
using System.Threading;
using Connecter.Components.ModelsVisualizer.Gltf;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GenerateGltfThumbnailAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly FilePath mFilePath;
        private readonly Viewport mViewport;
        /// <summary>
        /// This size plays no part in rendering. It is only reported with the finished image in the
        /// returned ThumbnailData.
        /// </summary>
        private readonly Size mOriginalImageSize;
        private readonly CancellationToken mCancellation;

        public GenerateGltfThumbnailAction(IFileSystem fileSystem, GenerateGltfThumbnailActionParams prms)
        {
            mFileSystem = fileSystem;
            mFilePath = prms.FilePath;
            mCancellation = prms.Cancellation;
            mOriginalImageSize = prms.OriginalImageSize;
            // The render target takes the thumbnail size, so the output bitmap has the thumbnail's
            // pixel dimensions.
            mViewport = new Viewport(prms.ThumbnailSize);
        }

        public ThumbnailData Execute()
        {
            var gltfFileReader = new GltfFileReader(mFileSystem, mFilePath);
            var maybeMetadata = gltfFileReader.ReadGltfMetadata();
            if (maybeMetadata.HasFailed)
            {
                return ThumbnailData.NotReadable;
            }

            // A non-empty string names an extension the file uses that the validator rejects.
            string maybeUnsupportedExtensionUsed = GltfValidator.ValidateGltfExtensionsUsed(gltfFileReader.GltfMetadata);
            if (StringUtil.IsNotNullOrEmpty(maybeUnsupportedExtensionUsed))
            {
                return ThumbnailData.NotReadable;
            }

            var thumbnail = TryRenderThumbnail(gltfFileReader);

            if (thumbnail == null)
            {
                return ThumbnailData.NotReadable;
            }

            // Freezing makes the WPF bitmap read-only, so it can be handed to other threads, such
            // as the UI thread.
            if (!thumbnail.IsFrozen)
            {
                thumbnail.Freeze();
            }

            // Converts the System.Drawing size into the WPF Size that ThumbnailData expects.
            return ThumbnailData.ForImage(thumbnail, new System.Windows.Size(mOriginalImageSize.Width,mOriginalImageSize.Height));
        }

        private System.Windows.Media.Imaging.BitmapSource TryRenderThumbnail(GltfFileReader reader)
        {
            System.Windows.Media.Imaging.WriteableBitmap snapshot = null;

            try
            {
                // Reverse disposal means the scene and the controllers added later are disposed
                // before the renderer they were attached to.
                using (var holder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse))
                {
                    var renderingSettings = new ModelRenderingSettings();

                    // The factory overload of Add returns the created renderer, so the HDR map
                    // loads only as part of that creation.
                    var sceneRenderer = holder.Add(() => new GltfPbrSceneRenderer(mFileSystem, LoadHDR(), renderingSettings));
                    sceneRenderer.InitializeRenderingEnvironment(mViewport.Size);

                    // These checks sit between the expensive steps. An OperationCanceledException
                    // is rethrown by the first catch, so the general catch does not turn it into
                    // NotReadable.
                    mCancellation.ThrowIfCancellationRequested();

                    var loadResult = LoadScene(reader);

                    mCancellation.ThrowIfCancellationRequested();

                    // If loading fails, snapshot stays null and Execute returns NotReadable.
                    if (loadResult.IsSuccessful)
                    {
                        var scene = loadResult.Scene;
                        // Registering the scene ties its disposal to the holder, before the
                        // renderer's.
                        holder.Add(scene);

                        sceneRenderer.SetScene(scene, CreateSceneContext(renderingSettings, scene, holder));
                        mCancellation.ThrowIfCancellationRequested();
                        // The snapshot variable is passed by reference, so Render fills the bitmap
                        // that this method returns.
                        sceneRenderer.Render(0, ref snapshot);
                    }
                }

                // The bitmap is not registered with the holder, so it outlives the disposal at the
                // end of the using block.
                return snapshot;
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception)
            {
            }
            // Reached after any exception other than cancellation. It returns null unless Render
            // already produced a bitmap, for example when only the disposal threw.
            return snapshot;
        }

        private HDRData LoadHDR() => HDRLoader.Load(mFileSystem, PBR.PBRDefaultRenderingSettings.StudioEnvironmentMapFilePath);

        private GltfSceneLoadResult LoadScene(GltfFileReader reader)
        {
            var sceneLoader = new GltfSceneLoader(reader, new GltfSceneLoadParams(reader.FilePath, mViewport, mCancellation));
            return sceneLoader.Run();
        }

        private SceneContext CreateSceneContext(IModelRenderingSettings renderingSettings,
            GltfScene scene, ObjectHolder objectHolder)
        {
            var sceneBoundingBox = scene.BoundingBox;

            // The two angles, -π/3 and π/6 (-60° and 30°), go to SceneContext with the scene's own
            // camera, main light and bounds.
            var sceneContext = new SceneContext(scene.Camera, scene.MainLight, sceneBoundingBox, -System.Math.PI / 3, System.Math.PI / 6);

            // Both controllers are added to the holder after the scene, so they are disposed
            // before it.
            InitializeCamera(renderingSettings, sceneContext, objectHolder);
            InitializeLight(renderingSettings, sceneContext, objectHolder);

            return sceneContext;
        }

        private void InitializeCamera(IModelRenderingSettings renderingSettings, SceneContext sceneContext,
            ObjectHolder objectHolder)
        {
            var cameraController = objectHolder.Add(() => new CameraController());
            cameraController.Initialize(renderingSettings, sceneContext);
            cameraController.Start();
        }

        private void InitializeLight(IModelRenderingSettings renderingSettings, SceneContext sceneContext, ObjectHolder objectHolder)
        {
            var lightController = objectHolder.Add(() => new LightController());
            lightController.Initialize(renderingSettings, sceneContext);
            lightController.Start();
        }
    }

    /// <summary>
    /// An immutable bundle of the action's inputs, since every setter is private.
    /// </summary>
    internal class GenerateGltfThumbnailActionParams
    {
        public FilePath FilePath { get; private set; }
        public Size ThumbnailSize { get; private set; }
        public Size OriginalImageSize { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public GenerateGltfThumbnailActionParams(FilePath filePath, Size thumbnailSize, Size originalImageSize,CancellationToken cancellation)
        {
            FilePath = filePath;
            ThumbnailSize = thumbnailSize;
            OriginalImageSize = originalImageSize;
            Cancellation = cancellation;
        }
    }
}
