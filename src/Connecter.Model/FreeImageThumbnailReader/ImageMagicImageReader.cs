/*
 * Supplies thumbnails and full-size bitmaps through Magick.NET for a fixed list of extensions,
 * exported through MEF as one shared instance at low priority. Each protected async override
 * queues a synchronous worker on either the thumbnail factory or the full-size factory. Each
 * worker passes the load call a callback that turns the decoded image into a WPF BitmapSource and
 * stores it in a local the worker returns afterwards. Thumbnail workers turn a failed load into
 * NotReadable, while full-size workers return null.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ImageMagick;
using Connecter.IO;
using sybelio.IO;


namespace Connecter.Model.FreeImageThumbnailReader
{
	/// <summary>
	/// Preview reader backed by Magick.NET for formats FreeImage handles less well, including PSD,
	/// HDR, EXR and TIFF.
	/// </summary>
	[Export(typeof(IImageFilePreviewReader))]
	[Export(typeof(IPreviewReader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImageMagicImageReader : SmallMidLargeFilePreviewReaderBase
	{
		public override PreviewReaderPriority Priority
		{
			get { return PreviewReaderPriority.Low; }
		}

		/// <summary>
		/// Passed to the base constructor as the mid and large file-size thresholds; the mid value
		/// is half the large one.
		/// </summary>
		private const long DefaultMidFileSizeThreashold = 1000000;
		private const long DefaultLargeFileSizeThreashold = 2000000;

		/// <summary>
		/// The same extension array fills both format lists of the base, so files and streams
		/// accept the same formats.
		/// </summary>
		[ImportingConstructor]
		public ImageMagicImageReader(IFileSystem fileSystem)
			: base(fileSystem, mSupportedFormats, mSupportedFormats, DefaultMidFileSizeThreashold, DefaultLargeFileSizeThreashold)
		{
		}

		/// <summary>
		/// The token goes both to StartNew, so a task whose token is already cancelled never runs
		/// the worker, and into the worker for the load itself.
		/// </summary>
		protected override Task<ThumbnailData> GenerateThumbanilCoreAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
		{
			return mThumbnailGenerationFactory.StartNew(() => GenerateThumbnailForFile(filePath, options, cancellation), cancellation);
		}

		protected override Task<ThumbnailData> GenerateThumbnailCoreAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
		{
			return mThumbnailGenerationFactory.StartNew(() => GenerateThumbnailForStream(stream, format, options, cancellation), cancellation);
		}

		protected override Task<BitmapSource> GenerateFullSizeImageCoreAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mFullSizeGenerationFactory.StartNew(() => GenerateFullSizeImageForFile(filePath, options, cancellation), cancellation);
		}

		protected override Task<BitmapSource> GenerateFullSizeImageCoreAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mFullSizeGenerationFactory.StartNew(() => GenerateFullSizeImageFromStream(stream, format, options, cancellation), cancellation);
		}

		/// <summary>
		/// Unlike the thumbnail workers, this has no sentinel, so a failed load reaches the caller
		/// as a null BitmapSource.
		/// </summary>
		private BitmapSource GenerateFullSizeImageFromStream(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			BitmapSource result = null;

			// result stays null if loading fails, since the callback is only called on success.
			ImageMagicService.TryLoadImageFromStream(stream, format, options.TransparencyOptions, cancellation, magicImage =>
			{
				result = ImageMagicService.CreateBitmapFromMagicImage(magicImage, options);
			});

			return result;
		}

		private BitmapSource GenerateFullSizeImageForFile(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			BitmapSource result = null;

			ImageMagicService.TryLoadImageFromFile(mFileSystem, filePath, options.TransparencyOptions, cancellation, magicImage =>
			{
				result = ImageMagicService.CreateBitmapFromMagicImage(magicImage, options);
			});

			return result;
		}

		private ThumbnailData GenerateThumbnailForStream(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
		{
			ThumbnailData result = null;

			ImageMagicService.TryLoadImageFromStream(stream, format, options.TransparencyOptions, cancellation, magicImage =>
			{
				// Scales into a square box of PreviewThumbBigSide; the file path uses
				// ScaleImageIfNecessary instead.
				magicImage.Scale((uint)options.PreviewThumbBigSide, (uint)options.PreviewThumbBigSide);

				// The caller's options are used only for transparency at load time; the conversion
				// itself uses None.
				var thumbnailBitmapSource = ImageMagicService.CreateBitmapFromMagicImage(magicImage, ImageGenerationOptions.None);
				// BaseWidth and BaseHeight give the original dimensions, not the scaled
				// thumbnail's.
				result = ThumbnailData.ForImage(thumbnailBitmapSource, new System.Windows.Size(magicImage.BaseWidth, magicImage.BaseHeight));
			});

			// A failed load leaves result null; it is turned into NotReadable so callers never get
			// null.
			if (result == null)
			{
				result = ThumbnailData.NotReadable;
			}

			return result;
		}

		private ThumbnailData GenerateThumbnailForFile(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
		{
			ThumbnailData result = null;
			ImageMagicService.TryLoadImageFromFile(mFileSystem, filePath, options.TransparencyOptions, cancellation, magicImage =>
			{
				// Sizing here follows the service's own rule instead of the fixed box used for
				// streams, so the two paths can give different thumbnail sizes for the same image.
				ImageMagicService.ScaleImageIfNecessary(magicImage, options.PreviewThumbBigSide);

				var thumbnailBitmapSource = ImageMagicService.CreateBitmapFromMagicImage(magicImage, ImageGenerationOptions.None);
				result = ThumbnailData.ForImage(thumbnailBitmapSource, new System.Windows.Size(magicImage.BaseWidth, magicImage.BaseHeight));
			});

			if (result == null)
			{
				result = ThumbnailData.NotReadable;
			}

			return result;
		}

		/// <summary>
		/// Declared static so the constructor initializer can pass it to the base before any
		/// instance exists.
		/// </summary>
		private static readonly string[] mSupportedFormats = { ".psd", ".hdr", ".hdri", ".exr", ".tif", ".tiff", ".svg", ".png"};
	}
}
