/*
 * Decodes images with ImageMagick from a file or stream and prepares them for WPF previews. The
 * Try methods wrap LoadImageFromStream, which decodes through CreateMagicImage, applies the
 * transparency setting in Adjust and passes the image to a callback that must finish with it
 * before it is disposed. The Try methods log and swallow load failures, but rethrow cancellation
 * to the caller. ScaleImageIfNecessary and CreateBitmapFromMagicImage then shrink an image and
 * convert it into a frozen BitmapSource.
 */
namespace Connecter.Model
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Threading;
	using Connecter.IO;
	using sybelio.Diagnostics;
	using sybelio.IO;
	using ImageMagick;

	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Reviewed. Suppression is OK here.")]
	internal static class ImageMagicService
	{
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
		public static void TryLoadImageFromFile(IFileSystem fileSystem, FilePath filePath, ImageTransparencyOptions transparencyOptions, CancellationToken cancellation, Action<MagickImage> onSuccess)
		{
			try
			{
				using (var fileStream = fileSystem.OpenFileStreamForReading(filePath))
				{
					// Checked after the file is opened but before decoding, so a cancelled request
					// skips the decode.
					cancellation.ThrowIfCancellationRequested();

					// We cannot just return the result of LoadImageFromStream as we want to dispose the image inside the using
					LoadImageFromStream(fileStream, filePath.FileExtension, transparencyOptions, cancellation, onSuccess);
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation passes through unlogged; any other exception from opening or
				// decoding is logged and swallowed, so onSuccess just never runs.
				throw;
			}
			catch (Exception e)
			{
				Log.Warn(e, string.Format("exception occurred while reading preview using ImageMagic from - {0}", filePath));
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
		public static void TryLoadImageFromStream(Stream stream, FileExtension format, ImageTransparencyOptions transparencyOptions, CancellationToken cancellation, Action<MagickImage> onSuccess)
		{
			try
			{
				LoadImageFromStream(stream, format, transparencyOptions, cancellation, onSuccess);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				Log.Warn(e, "exception occurred while reading preview using ImageMagic from stream");
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
		public static void LoadImageFromStream(Stream stream, FileExtension format, ImageTransparencyOptions transparencyOptions, CancellationToken cancellation, Action<MagickImage> onSuccess)
		{
			// The image lives only for this block, so onSuccess must copy or convert what it needs
			// rather than keep the reference. Errors propagate from here; callers that want them
			// logged use the Try methods.
			using (var magicImage = CreateMagicImage(stream, format))
			{
				cancellation.ThrowIfCancellationRequested();
				Adjust(magicImage, transparencyOptions);
				onSuccess.Invoke(magicImage);
			}
		}

		public static MagickImage CreateMagicImage(Stream stream, FileExtension format)
		{
			// SVG gets an explicit format, while other streams let ImageMagick detect the format
			// from their content.
			if (format == FileExtensions.SVG)
			{
				return new MagickImage(stream, MagickFormat.Svg);
			}

			return new MagickImage(stream);
		}

		public static void Adjust(MagickImage magicImage, ImageTransparencyOptions transparencyOptions)
		{
			if (transparencyOptions == ImageTransparencyOptions.UseSolidColorBackground)
			{
				// Makes every pixel fully opaque, so transparent areas no longer show through.
				magicImage.Alpha(AlphaAction.Opaque);
			}
		}

		public static void ScaleImageIfNecessary(MagickImage magicImage, int previewThumbBigSide)
		{
			// Only an image with a side above the limit is scaled. With a limit of 256, a 300x200
			// image is scaled and a 256x100 image is left alone.
			if ((magicImage.Width > previewThumbBigSide) || (magicImage.Height > previewThumbBigSide))
			{
				magicImage.Scale((uint)previewThumbBigSide, (uint)previewThumbBigSide);
			}
		}

		public static System.Windows.Media.Imaging.BitmapSource CreateBitmapFromMagicImage(MagickImage magicImage, ImageGenerationOptions options)
		{
			if (options.ImageConversionOptions == ImageConversionOptions.LimitPixelDepthTo32Bpp)
			{
				// At 8 bits per channel, four channels fit in 32 bits per pixel; images with lower
				// depths are left unchanged.
				if (magicImage.Depth > 8)
				{
					magicImage.SetBitDepth(8);
				}
			}

			var bitmapImage = magicImage.ToBitmapSource();
			// Freezing makes the bitmap read-only, so threads other than the one that created it
			// can use it.
			bitmapImage.Freeze();

			return bitmapImage;
		}
	}
}
