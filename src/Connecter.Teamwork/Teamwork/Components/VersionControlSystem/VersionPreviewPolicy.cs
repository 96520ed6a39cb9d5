/*
 * Holds the limits and format lists that decide which files get version previews and how preview
 * images are sized and saved. The full list covers images, 3D models and video. A smaller
 * image-only list decides whether a file can preview itself and whether the non-image file size
 * limit applies. The resize checks compare image dimensions against fixed bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Connecter.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class VersionPreviewPolicy
	{
		/// <summary>
		/// A thumbnail bound compared against the bitmap's Width and Height, which are
		/// device-independent units, not pixels.
		/// </summary>
		public const int PreviewThumbnailSize = 128;
		public const int MaxFullSizePreviewSize = 2048;
		public static IReadOnlyList<FileExtension> SupportedPreviewExtensions => mSupportedPreviewExtensions;
		public const long MaxNonImagePreviewFileSize = 52428800;
		public const int MaxPreviewsCount = 10;
		public const BitmapSourceSaveQuality PreviewQualityLevel = BitmapSourceSaveQuality.High;

		public const BitmapSourceSaveFormat PreviewBitmapSaveFormat = BitmapSourceSaveFormat.Png;

		/// <summary>
		/// An image-only subset of the supported list. Changing one list without the other alters
		/// whether a format can serve as its own preview.
		/// </summary>
		static readonly IReadOnlyList<FileExtension> mSupportedImagePreviewExtensions = new[]
		{
			FileExtensions.JPG,
			FileExtensions.JPEG,
			FileExtensions.PNG,
			FileExtensions.GIF,
			FileExtensions.BMP
		};

		static readonly IReadOnlyList<FileExtension> mSupportedPreviewExtensions = new[]
		{			
			FileExtensions.JPG, 
			FileExtensions.JPEG,
			FileExtensions.PNG,
			FileExtensions.GIF,
			FileExtensions.BMP,

			FileExtensions.GLB,
			FileExtensions.FBX,
			FileExtensions._3DS,

			FileExtensions.AVI,
			FileExtensions.MOV,
			FileExtensions.MPG,
			FileExtensions.MP4
		};

		public static bool ShouldResizeThumbnail(BitmapSource image)
		{
			// One side over the bound is enough: a 200 by 100 image returns true, and a 128 by 128
			// image returns false.
			return image.Width > PreviewThumbnailSize || image.Height > PreviewThumbnailSize;
		}

		public static long GetMaxPreviewFileSize(FileExtension format)
		{
			// Image formats get 0, and every other extension gets the non-image limit, including
			// extensions on neither list.
			if (mSupportedImagePreviewExtensions.Contains(format))
				return 0;
			return MaxNonImagePreviewFileSize;
		}

		public static bool ShouldResizeFullSizePreview(BitmapSource image)
		{
			return ShouldResizeFullSizePreview(image.PixelWidth, image.PixelHeight);
		}

		public static bool ShouldResizeFullSizePreview(int pixelWidth, int pixelHeight)
		{
			// The bound is inclusive: 2048 by 2048 returns false, and 2049 by 10 returns true.
			return pixelWidth > MaxFullSizePreviewSize || pixelHeight > MaxFullSizePreviewSize;
		}

		public static bool IsFormatSupported(FileExtension format)
		{
			return SupportedPreviewExtensions.Contains(format);
		}

		public static bool CanUseItemAsItsOwnPreview(FileExtension itemFormat)
		{
			// Only the image subset counts, so GLB, FBX and video files are supported for previews
			// but never preview themselves.
			return mSupportedImagePreviewExtensions.Contains(itemFormat);
		}
	}
}
