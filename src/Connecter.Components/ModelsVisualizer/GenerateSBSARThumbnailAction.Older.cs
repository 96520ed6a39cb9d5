/*
 * Renders a thumbnail for a Substance archive. TryRenderThumbnail reads the HDR from
 * PBRDefaultRenderingSettings.HDRFilePath and builds a rendering helper from mid-quality PBR scene
 * settings. It then loads the material in thumbnail-only mode and renders it into a bitmap. When
 * the load fails, the bitmap stays null and Execute returns NotReadable. Otherwise Execute freezes
 * the bitmap and returns it with the original image size. Cancellation surfaces as
 * OperationCanceledException.
 */
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Connecter.IO;
using Connecter.Model;
using Sybelio.FileFormats.Substance;
using Sybelio.Graphics;
using DrawingSize = System.Drawing.Size;

namespace Connecter.Components.ModelsVisualizer
{
	internal class GenerateSBSARThumbnailAction
	{
		private readonly FilePath mFilePath;
		private readonly Viewport mViewport;
		private readonly DrawingSize mOriginalImageSize;
		private readonly CancellationToken mCancellation;

		public GenerateSBSARThumbnailAction(GenerateSBSARThumbnailActionParams prms)
		{
			mFilePath = prms.FilePath;
			mCancellation = prms.Cancellation;
			mOriginalImageSize = prms.OriginalImageSize;
			mViewport = new Viewport(prms.ThumbnailSize);
		}

		public ThumbnailData Execute()
		{
			var image = TryRenderThumbnail();
			if (image == null)
			{
				return ThumbnailData.NotReadable;
			}

			// Freezing makes the WPF bitmap read-only, so it can be used from threads other than
			// the one that created it.
			if (!image.IsFrozen)
			{
				image.Freeze();
			}

			return ThumbnailData.ForImage(
				image, new Size(mOriginalImageSize.Width, mOriginalImageSize.Height));
		}

		private System.Windows.Media.Imaging.BitmapSource TryRenderThumbnail()
		{
			System.Windows.Media.Imaging.WriteableBitmap bitmap = null;

			var sceneSettings = PBRSceneSettings.ForQuality(PbrRenderingQuality.Mid, 45);

			// The helper is disposed after rendering, once the bitmap has been filled.
			using (var helper = CreateRenderingHelper(sceneSettings))
			{
				var loadResult = LoadMaterial(sceneSettings);
				if (loadResult.IsSuccessful)
				{
					// The token is checked between the material load and the render.
					mCancellation.ThrowIfCancellationRequested();
					helper.Material = loadResult.Material;
					helper.ShaderProgram = GLPbrShaderProgram.ForSceneSettings(sceneSettings);
					// The bitmap starts null and is filled through ref.
					helper.Render(
						ref bitmap, PBRDefaultRenderingSettings.BackgroundColor.ToDrawingColor(),
						OpenTK.Matrix4.Identity, false);
				}
			}

			return bitmap;
		}

		private PBRSceneRenderingHelper CreateRenderingHelper(PBRSceneSettings sceneSettings)
		{
			var hdr = LoadHDR();
			return new PBRSceneRenderingHelper(mViewport, hdr, sceneSettings);
		}

		private SBSARPbrMaterialLoadResult LoadMaterial(PBRSceneSettings sceneSettings)
		{
			var loader = new SBSARPbrMaterialLoader();

			return loader.Load(
				mFilePath, sceneSettings.SBSOutputSize,
				SBSImageGenerationOptions.OnlyThumbnail, mCancellation);
		}

		private HDRData LoadHDR()
		{
			var hdrReader = new Sybelio.FileFormats.Images.HDR.HDRFileReader();
			var result = hdrReader.ReadPixels(PBRDefaultRenderingSettings.HDRFilePath.FullPath);

			return new HDRData(result.Width, result.Height, result.Pixels);
		}
	}
}
