/*
 * Loads high dynamic range images from EXR, HDR or HDRI files into HDRData. A load mode chosen at
 * construction picks the decoder. EXR files always go through ImageMagick as 64-bit RGBA, while
 * other files use HDRFileReader in high resolution mode or ImageMagick as 24-bit RGB in low
 * resolution mode. The static helpers take the mode from the PBR default rendering settings, and
 * the async variants run the same synchronous load on the thread pool.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Sybelio.FileFormats.Images.HDR;
using sybelio.IO;
using ImageMagick;

namespace Connecter.Components.ModelsVisualizer
{
	internal class HDRLoader
	{
		private readonly IFileSystem mFileSystem;
		private readonly Connecter.IO.FilePath mHdrFilePath;
		private readonly HdrLoadMode mLoadMode;

		public static IReadOnlyList<Connecter.IO.FileExtension> SupportedExtension { get; private set; }

		static HDRLoader()
		{
			SupportedExtension = new[] {Connecter.IO.FileExtensions.EXR, Connecter.IO.FileExtensions.HDR, Connecter.IO.FileExtensions.HDRI};
		}

		/// <summary>
		/// Only tests membership in SupportedExtension; the file's contents are not checked.
		/// </summary>
		public static bool CanLoad(Connecter.IO.FileExtension format)
		{
			return SupportedExtension.Contains(format);
		}

		public static HDRData Load(IFileSystem fileSystem, Connecter.IO.FilePath filePath)
		{
			var hdriLoader = new HDRLoader(fileSystem, filePath, PBR.PBRDefaultRenderingSettings.HdrLoadMode);
			return hdriLoader.Load();
		}

		public static async Task<HDRData> LoadAsync(IFileSystem fileSystem, Connecter.IO.FilePath filePath)
		{
			var hdriLoader = new HDRLoader(fileSystem, filePath, PBR.PBRDefaultRenderingSettings.HdrLoadMode);
			// ConfigureAwait(false) lets the continuation resume without the caller's
			// synchronization context.
			return await hdriLoader.LoadAsync().ConfigureAwait(false);
		}

		public HDRLoader(IFileSystem fileSystem, Connecter.IO.FilePath hdrFilePath, HdrLoadMode loadMode)
		{
			mFileSystem = fileSystem;
			mHdrFilePath = hdrFilePath;
			mLoadMode = loadMode;
		}

		public HDRData Load()
		{
			HDRData hdrData = null;
			// A mode other than HighResolution or LowResolution matches no case, and the method
			// returns null.
			switch (mLoadMode)
			{
				case HdrLoadMode.HighResolution:
					hdrData = LoadWithHightResolution();
					break;

				case HdrLoadMode.LowResolution:
					hdrData = LoadWithLowResolution();
					break;
			}

			return hdrData;
		}

		public Task<HDRData> LoadAsync()
		{
			return Task.Run(() => Load());
		}

		private HDRData LoadWithHightResolution()
		{
			HDRData hdrData;
			if (mHdrFilePath.FileExtension.IsEXR())
				hdrData = LoadExr();
			else
				hdrData = LoadHighResolutionHdri();

			return hdrData;
		}

		private HDRData LoadWithLowResolution()
		{
			HDRData hdrData;
			if (mHdrFilePath.FileExtension.IsEXR())
				hdrData = LoadExr();
			else
				hdrData = LoadLowResolutionHdr();

			return hdrData;
		}

		private HDRData LoadExr()
		{
			HDRData hdrData;
			using (var stream = mFileSystem.OpenFileStreamForReading(mHdrFilePath))
			{
				using (var exrImage = new MagickImage(stream, MagickFormat.Exr))
				{
					// Mirrors the rows vertically before copying, so the pixel data starts with
					// the image's bottom row.
					exrImage.Flip();
					// Width and Height are cast to int for HDRData and BitmapPixelData. Pixels
					// stays null on this path.
					hdrData = new HDRData((int)exrImage.Width, (int)exrImage.Height, new BitmapPixelData(exrImage.GetPixels().GetValues(), (int)exrImage.Width, (int)exrImage.Height, PixelFormats.Rgba64));
				}
			}

			return hdrData;
		}

		private HDRData LoadLowResolutionHdr()
		{
			HDRData hdrData;
			using (var stream = mFileSystem.OpenFileStreamForReading(mHdrFilePath))
			{
				using (var hdriImage = new MagickImage(stream, MagickFormat.Hdr))
				{
					hdriImage.Flip();
					hdrData = new HDRData((int)hdriImage.Width, (int)hdriImage.Height,
						new BitmapPixelData(hdriImage.GetPixels().GetValues(), (int)hdriImage.Width, (int)hdriImage.Height, PixelFormats.Rgb24));
				}
			}

			return hdrData;
		}

		private HDRData LoadHighResolutionHdri()
		{
			var hdriLoader = new HDRFileReader();
			// Reads by FullPath directly rather than through mFileSystem, and fills the byte
			// Pixels field instead of PixelData.
			var result = hdriLoader.ReadPixels(mHdrFilePath.FullPath);

			return new HDRData(result.Width, result.Height, result.Pixels);
		}
	}
}
