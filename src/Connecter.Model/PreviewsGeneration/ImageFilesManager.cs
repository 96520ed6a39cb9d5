using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using ImageMagick;
using MetadataExtractor;
using MetadataExtractor.Formats.Iptc;
using sybelio.IO;

namespace Connecter.Model.PreviewsGeneration
{
	/// <summary>
	/// Image size, resolution and bit depth read from the image header (GDI+, or the imaging
	/// library for the formats GDI+ does not know); keywords and metadata read with
	/// MetadataExtractor.
	/// </summary>
	[Export(typeof(IImageFilesManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ImageFilesManager : IImageFilesManager
	{
		/// <summary>
		/// Formats that carry IPTC keywords.
		/// </summary>
		private static readonly ImmutableArray<FileExtension> mSupportedKeywordFormats =
			new[] { ".jpg", ".jpeg", ".tif", ".tiff", ".psd" }.Select(e => FileExtension.Create(e)).ToImmutableArray();

		private readonly IFileSystem mFileSystem;
		private readonly IFileContentService mFileContentService;
		private readonly IFileMetadataProvider mFileMetadataProvider;
		private readonly IImagePreviewsGenerator mImagePreviewsGenerator;

		public IReadOnlyList<FileExtension> SupportedKeywordFormats => mSupportedKeywordFormats;

		[ImportingConstructor]
		public ImageFilesManager(
			IFileSystem fileSystem,
			IFileContentService fileContentService,
			IFileMetadataProvider fileMetadataProvider,
			IImagePreviewsGenerator imagePreviewsGenerator)
		{
			mFileSystem = fileSystem;
			mFileContentService = fileContentService;
			mFileMetadataProvider = fileMetadataProvider;
			mImagePreviewsGenerator = imagePreviewsGenerator;
		}


		public bool IsImage(FileExtension extension)
		{
			return mImagePreviewsGenerator.IsImageFormatSupported(extension);
		}

		public bool CanGetKeywordsForExtension(FileExtension extension)
		{
			return mSupportedKeywordFormats.Contains(extension);
		}

		public bool CanReadMetadataForExtension(FileExtension extension)
		{
			return mFileMetadataProvider.CanGetMetadata(extension);
		}

		public Task<Size> GetImageSizeAsync(Stream stream, CancellationToken cancellation)
		{
			return Task.Run(() =>
			{
				var imageInfo = ReadImageInfo(stream, FileExtension.Empty, readKeywords: false);
				return new Size(imageInfo.Width, imageInfo.Height);
			}, cancellation);
		}

		public async Task<ActionResult<IEnumerable<FileMetadata>>> GetImageMetadataAsync(Stream stream, CancellationToken cancellation)
		{
			try
			{
				var metadata = await new MetadataExtratorProvider(mFileContentService).GetMetadataAsync(stream, cancellation).ConfigureAwait(false);
				return ActionResult.Successful(metadata);
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				return ActionResult<IEnumerable<FileMetadata>>.Failed(ex);
			}
		}

		public async Task<ActionResult<ImageInfo>> GetImageInfoAsync(Stream stream, FileExtension format, CancellationToken cancellation)
		{
			try
			{
				var imageInfo = await Task.Run(() => ReadImageInfo(stream, format, readKeywords: true), cancellation).ConfigureAwait(false);
				return ActionResult.Successful(imageInfo);
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				return ActionResult<ImageInfo>.Failed(ex);
			}
		}

		public async Task<ReadMetadataFromFileResult<Size>> GetImageSizeAsync(FilePath filePath, CancellationToken cancellation)
		{
			if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
			{
				return ReadMetadataFromFileResult.FileContentNotAvailableOnDisk(Size.Empty);
			}

			try
			{
				using (var stream = await mFileContentService.OpenFileStreamForReadingAsync(filePath, cancellation).ConfigureAwait(false))
				{
					var size = await GetImageSizeAsync(stream, cancellation).ConfigureAwait(false);
					return ReadMetadataFromFileResult.Successful(size);
				}
			}
			catch (Exception ex) when (ex is ArgumentException || ex is MagickException)
			{
				return ReadMetadataFromFileResult.NotAvailable(Size.Empty);
			}
		}

		public ReadMetadataFromFileResult<IEnumerable<string>> GetKeywords(FilePath filePath)
		{
			if (!mFileContentService.IsContentAvailableOnDisk(filePath))
			{
				return ReadMetadataFromFileResult.FileContentNotAvailableOnDisk(Enumerable.Empty<string>());
			}

			using (var stream = mFileSystem.OpenFileStreamForReading(filePath))
			{
				return ReadMetadataFromFileResult.Successful<IEnumerable<string>>(ReadKeywords(stream));
			}
		}

		public Task<GetFileMetadataResult> GetImageMetadataAsync(FilePath filePath, CancellationToken cancellation)
		{
			return mFileMetadataProvider.GetMetadataAsync(filePath, cancellation);
		}

		public async Task<GetImageFileInfoResult> GetImageInfoAsync(FilePath filePath, CancellationToken cancellation)
		{
			if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
			{
				return GetImageFileInfoResult.ContentNotAvailableOnDisk(filePath);
			}

			using (var stream = await mFileContentService.OpenFileStreamForReadingAsync(filePath, cancellation).ConfigureAwait(false))
			{
				var imageInfo = await Task.Run(() => ReadImageInfo(stream, filePath.FileExtension, readKeywords: true), cancellation).ConfigureAwait(false);
				return GetImageFileInfoResult.Successful(filePath, imageInfo);
			}
		}

		public async Task<GetItemImageFileInfoResult> GetImageFileInfoAsync(IBaseItem item, CancellationToken cancellation)
		{
			var result = await GetImageInfoAsync(item.FilePath, cancellation).ConfigureAwait(false);
			return result.IsSuccessful
				? GetItemImageFileInfoResult.Successful(item, result.ImageInfo)
				: GetItemImageFileInfoResult.ContentNotAvailableOnDisk(item);
		}


		/// <summary>
		/// Reads the header only; an image neither GDI+ nor the imaging library reads throws.
		/// </summary>
		private static ImageInfo ReadImageInfo(Stream stream, FileExtension format, bool readKeywords)
		{
			if (!stream.CanSeek)
			{
				var memoryStream = new MemoryStream();
				stream.CopyTo(memoryStream);
				memoryStream.Position = 0;
				stream = memoryStream;
			}

			var start = stream.Position;
			ImageInfo imageInfo;
			try
			{
				using (var image = Image.FromStream(stream, useEmbeddedColorManagement: false, validateImageData: false))
				{
					imageInfo = new ImageInfo
					{
						Width = image.Width,
						Height = image.Height,
						HorizontalResolution = image.HorizontalResolution,
						VerticalResolution = image.VerticalResolution,
						BitsPerPixel = Image.GetPixelFormatSize(image.PixelFormat)
					};
				}
			}
			catch (ArgumentException)
			{
				// PSD, TGA, HDR, EXR... are not GDI+ formats.
				stream.Position = start;
				using (var image = new MagickImage())
				{
					if (format == FileExtensions.SVG)
						image.Ping(stream, new MagickReadSettings { Format = MagickFormat.Svg });
					else
						image.Ping(stream);

					imageInfo = new ImageInfo
					{
						Width = (int)image.Width,
						Height = (int)image.Height,
						HorizontalResolution = (float)image.Density.X,
						VerticalResolution = (float)image.Density.Y,
						BitsPerPixel = (int)(image.Depth * image.ChannelCount)
					};
				}
			}

			if (readKeywords)
			{
				stream.Position = start;
				imageInfo.Keywords = ReadKeywords(stream);
			}

			return imageInfo;
		}

		/// <summary>
		/// The IPTC keywords of the image; none when the format carries no metadata
		/// MetadataExtractor reads.
		/// </summary>
		private static IReadOnlyList<string> ReadKeywords(Stream stream)
		{
			IReadOnlyList<MetadataExtractor.Directory> directories;
			try
			{
				directories = ImageMetadataReader.ReadMetadata(stream);
			}
			catch (ImageProcessingException)
			{
				return Array.Empty<string>();
			}

			return directories.OfType<IptcDirectory>()
				.SelectMany(d => d.GetKeywords() ?? Enumerable.Empty<string>())
				.Distinct()
				.ToList();
		}
	}
}
