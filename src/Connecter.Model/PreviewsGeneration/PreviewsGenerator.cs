using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio;
using sybelio.IO;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Thumbnails;

namespace Connecter.Model.PreviewsGeneration
{
	/// <summary>
	/// Thumbnails and full-size previews for any file: the preview reader of highest priority that
	/// reads the extension does the work; formats only the file format libraries know give
	/// thumbnails through their thumbnail readers; plain images and archive entries go through the
	/// image previews generator. Additional previews come from the auto previews generators.
	/// </summary>
	[Export(typeof(IPreviewsGenerator))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class PreviewsGenerator : IPreviewsGenerator
	{
		private readonly IFileSystem mFileSystem;
		private readonly IFileContentService mFileContentService;
		private readonly ISettingsManager mSettingsManager;
		private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
		private readonly ImmutableArray<IPreviewReader> mPreviewReaders;
		private readonly ImmutableArray<IThumbnailReader> mThumbnailReaders;
		private readonly ImmutableArray<IAutoPreviewsGenerator> mAutoPreviewsGenerators;
		private readonly Lazy<ApplicationContext> mApplicationContext;

		public event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;

		public IReadOnlyList<FileExtension> SupportedImageFormats => mImagePreviewsGenerator.SupportedImageFormats;

		[ImportingConstructor]
		public PreviewsGenerator(
			IFileSystem fileSystem,
			IFileContentService fileContentService,
			ISettingsManager settingsManager,
			IImagePreviewsGenerator imagePreviewsGenerator,
			[ImportMany] IEnumerable<IPreviewReader> previewReaders,
			[ImportMany] IEnumerable<IThumbnailReader> thumbnailReaders,
			[ImportMany] IEnumerable<IAutoPreviewsGenerator> autoPreviewsGenerators)
		{
			mFileSystem = fileSystem;
			mFileContentService = fileContentService;
			mSettingsManager = settingsManager;
			mImagePreviewsGenerator = imagePreviewsGenerator;
			// Highest priority first, so the first reader that reads an extension is the one used.
			mPreviewReaders = previewReaders.OrderByDescending(r => r.Priority).ToImmutableArray();
			mThumbnailReaders = thumbnailReaders.ToImmutableArray();
			mAutoPreviewsGenerators = autoPreviewsGenerators.ToImmutableArray();
			// The libraries' readers and generators are initialized once, on first use.
			mApplicationContext = new Lazy<ApplicationContext>(InitializeLibraries);

			// A reader whose output changes (a newer reader version, a reader enabled later) tells
			// the item previews to regenerate the previews of its extensions.
			foreach (var reader in mPreviewReaders)
			{
				reader.PreviewsGenerationChanged += OnReaderPreviewsGenerationChanged;
			}
		}


		public bool CanGenerateAdditionalPreviewsForExtension(FileExtension extension)
		{
			return FindAutoPreviewsGenerator(extension) != null;
		}

		public Task<GenerateAdditionalPreviewsResult> GenerateAdditionalPreviewsAsync(FilePath filePath)
		{
			var generator = FindAutoPreviewsGenerator(filePath.FileExtension);
			if (generator == null)
			{
				return Task.FromResult(GenerateAdditionalPreviewsResult.Empty);
			}

			// The previews are written in a new temporary directory; the caller links them to the
			// item and deletes them.
			return Task.Run(() =>
			{
				_ = mApplicationContext.Value;
				var destinationDirectory = mSettingsManager.GetRandomTempDataDirectory().FullPath;
				mFileSystem.CreateDirectory(destinationDirectory);
				var previews = generator.GeneratePreviews(filePath.FullPath, destinationDirectory).ToList();
				return GenerateAdditionalPreviewsResult.FromFullPaths(previews);
			});
		}

		public async Task<ThumbnailData> GenerateThumbnailPreviewForAsync(FilePath filePath, CancellationToken cancellation, ThumbnailGenerationOptions options = null)
		{
			if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
			{
				return ThumbnailData.FileContentNotAvailableOnDisk;
			}

			var extension = filePath.FileExtension;
			var thumbnailOptions = WithThumbnailSize(options);

			var previewReader = FindPreviewReader(extension);
			if (previewReader != null)
			{
				return await previewReader.ReadThumbnailAsync(filePath, thumbnailOptions, cancellation).ConfigureAwait(false);
			}

			if (mImagePreviewsGenerator.IsImageFormatSupported(extension))
			{
				return await mImagePreviewsGenerator.GenerateImageThumbnailPreviewAsync(filePath, cancellation, thumbnailOptions.ThumbnailGenerationFlags).ConfigureAwait(false);
			}

			var thumbnailReader = FindThumbnailReader(extension);
			if (thumbnailReader != null)
			{
				return await Task.Run(() => ReadThumbnail(thumbnailReader, filePath, thumbnailOptions.PreviewThumbBigSide), cancellation).ConfigureAwait(false);
			}

			return ThumbnailData.ImageNotAvailable;
		}

		public async Task<ThumbnailData> GenerateThumbnailPreviewForAsync(ArchiveEntryPath archiveEntryPath, CancellationToken cancellation, ThumbnailGenerationOptions options = null)
		{
			var extension = archiveEntryPath.FileExtension;
			if (!mImagePreviewsGenerator.IsImageFormatSupported(extension))
			{
				return ThumbnailData.ImageNotAvailable;
			}

			var flags = options != null ? options.ThumbnailGenerationFlags : ThumbnailGenerationFlags.Quality;
			return await mFileContentService.OpenZipArchiveForReadingAsync(archiveEntryPath.ArchiveFilePath, cancellation, async (archive, ct) =>
			{
				var entry = archive.GetEntry(archiveEntryPath.FullName);
				if (entry == null)
				{
					return ThumbnailData.ImageNotAvailable;
				}

				using (var stream = entry.ToMemoryStream())
				{
					return await mImagePreviewsGenerator.GenerateImageThumbnailPreviewAsync(stream, extension, ct, flags).ConfigureAwait(false);
				}
			}).ConfigureAwait(false);
		}

		public async Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			if (!mFileSystem.FileExists(filePath.FullPath))
			{
				return GeneratePreviewResult.ImageMissing;
			}

			if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
			{
				return GeneratePreviewResult.FileContentNotAvailableOnDisk;
			}

			var extension = filePath.FileExtension;
			var previewReader = FindPreviewReader(extension);
			if (previewReader != null)
			{
				if (!previewReader.SupportsFullSizePreview)
				{
					return GeneratePreviewResult.PreviewSizeNotSupported;
				}

				var bitmap = await previewReader.ReadFullSizeImageAsync(filePath, options ?? ImageGenerationOptions.None, cancellation).ConfigureAwait(false);
				return bitmap != null ? GeneratePreviewResult.Successful(bitmap) : GeneratePreviewResult.ImageNotReadable;
			}

			if (mImagePreviewsGenerator.IsImageFormatSupported(extension))
			{
				return await mImagePreviewsGenerator.GenerateImageFullSizePreviewAsync(filePath, options ?? ImageGenerationOptions.None, cancellation).ConfigureAwait(false);
			}

			// The format libraries' readers give thumbnails only.
			if (FindThumbnailReader(extension) != null)
			{
				return GeneratePreviewResult.PreviewSizeNotSupported;
			}

			return GeneratePreviewResult.ImageNotSupported;
		}

		public async Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(ArchiveEntryPath archiveEntryPath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			var extension = archiveEntryPath.FileExtension;
			if (!mImagePreviewsGenerator.IsImageFormatSupported(extension))
			{
				return GeneratePreviewResult.ImageNotSupported;
			}

			return await mFileContentService.OpenZipArchiveForReadingAsync(archiveEntryPath.ArchiveFilePath, cancellation, async (archive, ct) =>
			{
				var entry = archive.GetEntry(archiveEntryPath.FullName);
				if (entry == null)
				{
					return GeneratePreviewResult.ImageMissing;
				}

				using (var stream = entry.ToMemoryStream())
				{
					return await mImagePreviewsGenerator.GenerateImageFullSizePreviewAsync(stream, extension, options ?? ImageGenerationOptions.None, ct).ConfigureAwait(false);
				}
			}).ConfigureAwait(false);
		}

		public Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(FilePath filePath, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			return mImagePreviewsGenerator.GenerateImageThumbnailPreviewAsync(filePath, cancellation, flags);
		}

		public Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mImagePreviewsGenerator.GenerateImageFullSizePreviewAsync(filePath, options, cancellation);
		}

		public Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(Stream stream, FileExtension format, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			return mImagePreviewsGenerator.GenerateImageThumbnailPreviewAsync(stream, format, cancellation, flags);
		}

		public Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mImagePreviewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, options, cancellation);
		}


		private IPreviewReader FindPreviewReader(FileExtension extension)
		{
			return mPreviewReaders.FirstOrDefault(r => r.CanRead(extension));
		}

		private IThumbnailReader FindThumbnailReader(FileExtension extension)
		{
			return mThumbnailReaders.FirstOrDefault(r => r.SupportedExtensions.Contains(extension.Value, StringComparer.OrdinalIgnoreCase));
		}

		private IAutoPreviewsGenerator FindAutoPreviewsGenerator(FileExtension extension)
		{
			return mAutoPreviewsGenerators.FirstOrDefault(g => g.CanGeneratePreviewsFor(extension.Value));
		}

		/// <summary>
		/// Options without a size (0) take the thumbnail size of the settings.
		/// </summary>
		private ThumbnailGenerationOptions WithThumbnailSize(ThumbnailGenerationOptions options)
		{
			if (options == null)
			{
				return ThumbnailGenerationOptions.WithQuality(mSettingsManager.ItemThumbnailsMaxSize);
			}

			return options.PreviewThumbBigSide > 0
				? options
				: new ThumbnailGenerationOptions(mSettingsManager.ItemThumbnailsMaxSize, options.ThumbnailGenerationFlags, options.TransparencyOptions);
		}

		private ThumbnailData ReadThumbnail(IThumbnailReader reader, FilePath filePath, int previewThumbBigSide)
		{
			_ = mApplicationContext.Value;
			BitmapSource bitmapSource;
			if (!reader.ReadThumbnail(filePath.FullPath, ThumbnailSize.ExtraLarge, out bitmapSource) || bitmapSource == null)
			{
				return ThumbnailData.ImageNotAvailable;
			}

			var originalSize = new Size(bitmapSource.Width, bitmapSource.Height);
			if (Math.Max(originalSize.Width, originalSize.Height) > previewThumbBigSide)
			{
				bitmapSource = bitmapSource.Resize(previewThumbBigSide);
			}

			if (!bitmapSource.IsFrozen)
			{
				bitmapSource.Freeze();
			}

			return ThumbnailData.ForImage(bitmapSource, originalSize);
		}

		private ApplicationContext InitializeLibraries()
		{
			var context = new ApplicationContext
			{
				TemporaryDataDirectory = mSettingsManager.TemporaryDataDirectory.FullPath,
				PluginsDataDirectory = mSettingsManager.PluginsDataDirectory.FullPath
			};

			foreach (var reader in mThumbnailReaders)
			{
				reader.Initialize(context);
			}

			foreach (var generator in mAutoPreviewsGenerators)
			{
				generator.Initialize(context);
			}

			return context;
		}

		private void OnReaderPreviewsGenerationChanged(object sender, SingleValueEventArgs<IEnumerable<FileExtension>> e)
		{
			PreviewsGenerationChanged?.Invoke(this, e);
		}

		/// <summary>
		/// The directories the file format libraries write to.
		/// </summary>
		private sealed class ApplicationContext : IApplicationContext
		{
			public string TemporaryDataDirectory { get; set; }
			public string PluginsDataDirectory { get; set; }
		}
	}
}
