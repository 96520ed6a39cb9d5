using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio.IO;

namespace Connecter
{
	/// <summary>
	/// Extension wrappers over WPF BitmapSource. Apart from GetLargestSidePixelSize and
	/// EncodeImageAsync, each call only forwards to a helper class.
	/// </summary>
	public static class BitmapExtensions
	{
		#region Helper methods - GetAttributes.

		/// <summary>
		/// Gets the image's aspect ratio.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns>The aspect ratio of the image.</returns>
		public static AspectRatio GetAspectRatio(this BitmapSource bitmap)
		{
			return ImageService.GetAspectRatio(bitmap);
		}

		#endregion

		#region Helper methods - Encode image

		/// <summary>
		/// Encodes the specified image.
		/// The encoding quality depends on the specified quality.
		/// </summary>
		public static EncodedImageData EncodeImage(this BitmapSource bitmap, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			return ImageService.EncodeImage(bitmap, quality);
		}


		/// <summary>
		/// Encodes the specified image and returns its data.
		/// </summary>
		public static Byte[] GetImageData(this BitmapSource bitmap, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			// Encodes the image and keeps only the encoded bytes from the result.
			return bitmap.EncodeImage(quality).ImageData;
		}

		public static Byte[] GetImageData(this BitmapSource bitmap, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			return ImageService.GetImageData(bitmap, format, quality);
		}
		#endregion

		#region Helper methods - Size.

		public static long GetSizeInBytes(this BitmapSource bitmap)
		{
			return BitmapUtils.GetSizeInBytes(bitmap);
		}

		public static int GetStride(this BitmapSource bitmap)
		{
			return BitmapUtils.GetStride(bitmap);
		}

		/// <summary>
		/// Uses pixel dimensions, not the DPI-dependent Width/Height. For example, a 1920x1080
		/// image gives 1920.
		/// </summary>
		public static Int32 GetLargestSidePixelSize(this BitmapSource bitmap)
		{
			return Math.Max(bitmap.PixelWidth, bitmap.PixelHeight);
		}
		#endregion

		#region Helper methods - Pixels.

		public static BitmapPixelData ReadPixels(this BitmapSource bitmap)
		{
			return BitmapPixelReader.ReadPixels(bitmap);
		}

		public static Byte[] ReadPixelsToByteArray(this BitmapSource bitmap)
		{
			return BitmapPixelReader.ReadPixelsToByteArray(bitmap);
		}

		#endregion

		#region Helper methods - Resize.

		public static BitmapSource Resize(this BitmapSource bitmap, Int32 bigSideLenght)
		{
			return BitmapResizer.Resize(bitmap, bigSideLenght);
		}

		public static BitmapSource Resize(this BitmapSource bitmap, double width, double height)
		{
			return BitmapResizer.Resize(bitmap, width, height);
		}

		#endregion

		#region Helper methods - Tile.

		public static BitmapSource Tile(this BitmapSource bitmap, int rowsCount, int columnsCount)
		{
			return BitmapTiler.Tile(bitmap, rowsCount, columnsCount);
		}

		public async static Task<BitmapSource> TileAsync(this BitmapSource bitmap, int rowsCount, int columnsCount)
		{
			// Awaited without ConfigureAwait(false), so the method resumes on the caller's
			// context.
			return await BitmapTiler.TileAsync(bitmap, rowsCount, columnsCount);
		}

		#endregion

		#region Helper methods Save.


		/// <summary>
		/// The encoding quality depends on the specified quality.
		/// </summary>
		public async static Task<EncodedImageData> EncodeImageAsync(this BitmapSource bitmap, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			// We need to warp the encode action to run it on another thread.
			// So the caller thread, where this method will run, won't be stuck.
			var frozenBitmap = bitmap.IsFrozen ? bitmap : (BitmapSource)bitmap.GetAsFrozen();
			return await Task.Run(() =>
			{
				// The bitmap is used on a thread-pool thread. A WPF object that is not frozen can
				// only be used on the thread that created it, so a frozen copy is used here.
				return frozenBitmap.EncodeImage(quality);
			});
		}

		/// <summary>
		/// Saves the specified image.
		/// </summary>
		public static void Save(this BitmapSource bitmap, FilePath filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			ImageService.Save(bitmap, filePath, format, quality);
		}

		/// <summary>
		/// Saves the specified image to specific format.
		/// </summary>
		public static Task SaveAsync(this BitmapSource bitmap, FilePath filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			return ImageService.SaveAsync(bitmap, filePath, format, quality);
		}

		/// <summary>
		/// Saves the specified image.
		/// </summary>
		public static void Save(this BitmapSource bitmap, string filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			ImageService.Save(bitmap, filePath, format, quality);
		}

		/// <summary>
		/// Saves the specified image
		/// </summary>
		public static void Save(this BitmapSource bitmap, IFileSystem fileSystem, FilePath filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			// The IFileSystem overloads pass the file system first, ahead of the bitmap, matching
			// the service's parameter order rather than this method's.
			ImageService.Save(fileSystem, bitmap, filePath, format, quality);
		}

		/// <summary>
		/// Saves the specified image to specific format.
		/// </summary>
		public static Task SaveAsync(this BitmapSource bitmap, IFileSystem fileSystem, FilePath filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			return ImageService.SaveAsync(fileSystem, bitmap, filePath, format, quality);
		}

		/// <summary>
		/// Saves the specified image.
		/// </summary>
		public static void Save(this BitmapSource bitmap, IFileSystem fileSystem, string filePath, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality = BitmapSourceSaveQuality.VeryHigh)
		{
			ImageService.Save(fileSystem, bitmap, filePath, format, quality);
		}

		#endregion
	}
}
