/*
 * Asks the operating system's thumbnail provider for a preview of a file, trying thumbnail sizes
 * until one is returned. GetPreviewFromOS first checks that the file is readable, then returns the
 * first bitmap it obtains, frozen for use on other threads. GetThumbnailFromOS builds on it,
 * shrinking that bitmap to the requested side and mapping each status to a ThumbnailData value.
 */
namespace Connecter.Model
{
	using System;
	using System.Collections.Immutable;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Media.Imaging;
	using sybelio;
	using Sybelio.FileFormats.Core;
	using Sybelio.FileFormats.Thumbnails;
	using sybelio.IO;

	[Export(typeof(IPreviewsFromOSReader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class PreviewsFromOSReader : IPreviewsFromOSReader
	{
		private readonly ImmutableArray<ThumbnailSize> mAllThumbnailSizes;
		private readonly IFileSystem mFileSystem;

		[ImportingConstructor]
		public PreviewsFromOSReader(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
			// Enum.GetValues lists the values sorted by numeric value, which sets the order the
			// loop below walks.
			mAllThumbnailSizes = ((ThumbnailSize[])Enum.GetValues(typeof(ThumbnailSize))).ToImmutableArray();
		}

		public GetPreviewFromOSResult GetPreviewFromOS(Connecter.IO.FilePath filePath, CancellationToken cancellation)
		{
			var canRead = mFileSystem.CanReadFile(filePath, cancellation);
			if (!canRead)
			{
				return GetPreviewFromOSResult.Failed(GetPreviewFromOSStatus.FileNotReadable);
			}

			// Walks from the highest enum value down and stops at the first size the reader
			// supplies; if none succeeds, the result is PreviewNotAvailable.
			for (var i = mAllThumbnailSizes.Length - 1; i >= 0; i--)
			{
				cancellation.ThrowIfCancellationRequested();

				var thumbnailSize = mAllThumbnailSizes[i];
				BitmapSource bitmapSource = null;
				if (FileThumbnailReader.ReadThumbnail(filePath.FullPath, thumbnailSize, out bitmapSource))
				{
					// In case of not being frozen, make it so, otherwise it throw when we try to use it on another thread
					if (!bitmapSource.IsFrozen)
					{
						bitmapSource.Freeze();
					}

					return GetPreviewFromOSResult.Successful(bitmapSource);
				}
			}

			return GetPreviewFromOSResult.Failed(GetPreviewFromOSStatus.PreviewNotAvailable);
		}

		public ThumbnailData GetThumbnailFromOS(Connecter.IO.FilePath filePath, int previewThumbBigSide, CancellationToken cancellation)
		{
			var result = GetPreviewFromOS(filePath, cancellation);
			switch (result.Status)
			{
				case GetPreviewFromOSStatus.Successful:
					var bitmapSource = result.Image;
					// Captured before any resize, so ThumbnailData still reports the size of the
					// bitmap the OS returned.
					var originalSize = new Size(bitmapSource.Width, bitmapSource.Height);
					// Resizes only when the larger side clearly exceeds the target. With a target
					// of 256, a 1024x768 bitmap is resized and a 200x150 one is kept.
					if (!DoubleUtil.GreaterThanOrClose(previewThumbBigSide, Math.Max(originalSize.Width, originalSize.Height)))
					{
						bitmapSource = bitmapSource.Resize(previewThumbBigSide);
					}

					return ThumbnailData.ForImage(bitmapSource, originalSize);
				case GetPreviewFromOSStatus.FileNotReadable:
					return ThumbnailData.NotReadable;
				case GetPreviewFromOSStatus.PreviewNotAvailable:
					return ThumbnailData.ImageNotAvailable;
				// Any unlisted status is treated as not readable.
				default:
					return ThumbnailData.NotReadable;
			}
		}
	}
}
