/*
 * Renders a thumbnail for an SBSAR material by loading it, placing it in the default PBR scene lit
 * by a studio HDR environment map, and rendering one frame into a bitmap. Execute calls
 * TryRenderThumbnail, which takes a PBRSceneRenderingHelper through StartSetup, material and
 * shader assignment, scene creation, FinalizeSetup with the HDR data, and finally Render. The
 * helper is disposed when the using block ends, whether rendering completes or throws.
 * Cancellation is checked between setup steps, and since nothing here catches,
 * OperationCanceledException reaches the caller of Execute.
 */
using Connecter.Diagnostics;
using Connecter.Model;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Components.ModelsVisualizer.Substance;
using Connecter.IO;
using Sybelio.FileFormats.Images.HDR;
using Sybelio.FileFormats.Substance;
using Sybelio.Graphics;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

using Size = System.Drawing.Size;
using WinMediaColorExtensions = System.Windows.Media.ColorExtensions;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GenerateSBSARThumbnailAction
    {
        private readonly FilePath mFilePath;
        /// <summary>
        /// Built from the thumbnail size and handed to both the rendering helper and the scene, so
        /// the rendered bitmap has the thumbnail's dimensions.
        /// </summary>
        private readonly Viewport mViewport;
        /// <summary>
        /// Used only as the size reported next to the image; rendering ignores it.
        /// </summary>
        private readonly Size mOriginalImageSize;
        private readonly CancellationToken mCancellation;

        public GenerateSBSARThumbnailAction(GenerateSBSARThumbnailActionParams prms)
        {
            mFilePath = prms.FilePath;
            mCancellation = prms.Cancellation;
            mOriginalImageSize = prms.OriginalImageSize;
            mViewport = new Viewport(prms.ThumbnailSize);
        }

        /// <summary>
        /// A null bitmap, which results when the material fails to load, becomes
        /// ThumbnailData.NotReadable; otherwise the bitmap is frozen and paired with the original
        /// size.
        /// </summary>
        public ThumbnailData Execute()
        {            
            BitmapSource imageSource = TryRenderThumbnail();
            if (imageSource == null)
                return ThumbnailData.NotReadable;
            
            // Freezing a WPF bitmap makes it immutable, so threads other than the rendering one,
            // such as the UI thread, can read it.
            if (! imageSource.IsFrozen)
                imageSource.Freeze();

            return ThumbnailData.ForImage(imageSource,
                new System.Windows.Size(mOriginalImageSize.Width, mOriginalImageSize.Height));
        }

        /// <summary>
        /// renderedBitmap starts as null and is filled only through Render's ref parameter, so any
        /// path that skips rendering returns null.
        /// </summary>
        private BitmapSource TryRenderThumbnail()
        {
            WriteableBitmap renderedBitmap = null;

            // These settings are shared by both later steps: LoadMaterial takes the SBS output
            // size from them, and CreateDefaultPbrScene builds the scene from them.
            PBR.PBRSceneSettings sceneSettings = PBR.PBRSceneSettings.ForQuality(RenderingQuality.Low, 45f);
            
            using (PBRSceneRenderingHelper sceneRenderingHelper = CreateRenderingHelper())
            {
                // StartSetup runs before the material load, and FinalizeSetup must follow the
                // material, shader and scene assignments before Render is called.
                sceneRenderingHelper.StartSetup();
                SBSARMaterialLoadResult loadMaterialResult = LoadMaterial(sceneSettings);

                // If cancellation is requested, the exception leaves the using block, so the
                // helper is still disposed.
                mCancellation.ThrowIfCancellationRequested();

                if (loadMaterialResult.IsSuccessful)
                {
                    sceneRenderingHelper.Material = loadMaterialResult.Material;
                    // The shader program is stored on the helper, and the next step reads it back
                    // when it builds the scene.
                    sceneRenderingHelper.ShaderProgram = GLPbrShaderProgram.Create(false, 0.015f);

                    mCancellation.ThrowIfCancellationRequested();

                    sceneRenderingHelper.Scene = SceneInitializer.CreateDefaultPbrScene(
                        sceneSettings, mViewport, sceneRenderingHelper.Material, sceneRenderingHelper.ShaderProgram);

                    mCancellation.ThrowIfCancellationRequested();

                    sceneRenderingHelper.FinalizeSetup(LoadHDR());

                    mCancellation.ThrowIfCancellationRequested();

                    // Both trailing angle arguments are zero here, unlike the Assimp path, which
                    // passes -π/3 and π/6.
                    var sceneContext = new SceneContext(
                        sceneRenderingHelper.Scene.Camera,
                        sceneRenderingHelper.Scene.MainLight,
                        sceneRenderingHelper.Scene.BoundingBox,
                        0d, 0d);

                    // The WPF background colour is converted to a System.Drawing colour for the
                    // renderer. The bitmap is passed by ref, and if it is still null afterwards,
                    // Execute reports NotReadable.
                    sceneRenderingHelper.Render(
                        ref renderedBitmap, sceneContext,
                        WinMediaColorExtensions.ToDrawingColor(PBRDefaultRenderingSettings.BackgroundColor),
                        false, true, new Angle(0f, AngleUnit.Radians));
                }
            }

            return renderedBitmap;
        }

        private PBRSceneRenderingHelper CreateRenderingHelper()
        {
            return new PBRSceneRenderingHelper(mViewport);
        }

        /// <summary>
        /// Images are flipped vertically on load, and the specular-glossiness workflow is
        /// requested. The cancellation token is passed to the loader as well.
        /// </summary>
        private SBSARMaterialLoadResult LoadMaterial(PBR.PBRSceneSettings sceneSettings)
        {
            var materialLoader = new SBSARMaterialLoader(
                MaterialLoadOptions.WithFlipImagesVertically());

            // The loader loads the material and renders its images at the output size chosen by
            // the scene settings, without embedding them.
            SBSARMaterialLoadResult loadResult = materialLoader.Load(
                mFilePath, 
                SBSMaterialOptions.None,
                new SBSARMaterialLoadParams(
                    sceneSettings.SBSOutputSize,
                    SBSWorkflowType.SpecularGlossiness,
                    SBSImageGenerationOptions.None), 
                mCancellation);

            return loadResult;
        }

        /// <summary>
        /// Reads the studio environment map from its default path on every call, with no caching.
        /// Read errors propagate out of TryRenderThumbnail.
        /// </summary>
        private HDRData LoadHDR()
        {   
            HDRReadPixelsResult readPixelsResult = new HDRFileReader().ReadPixels(
                PBR.PBRDefaultRenderingSettings.StudioEnvironmentMapFilePath.FullPath);

            return new HDRData(
                readPixelsResult.Width, readPixelsResult.Height, readPixelsResult.Pixels);
        }
    }

    /// <summary>
    /// Immutable bundle of inputs; every property is set only by the constructor.
    /// </summary>
    internal class GenerateSBSARThumbnailActionParams
    {
        public FilePath FilePath { get; private set; }
        public CancellationToken Cancellation { get; private set; }
        public Size ThumbnailSize { get; private set; }
        public Size OriginalImageSize { get; private set; }

        public GenerateSBSARThumbnailActionParams(
            FilePath filePath,
            Size thumbnailSize,
            Size originalImageSize,
            CancellationToken cancellation)
        {
            FilePath = filePath;
            ThumbnailSize = thumbnailSize;
            OriginalImageSize = originalImageSize;
            Cancellation = cancellation;
        }
    }
}
