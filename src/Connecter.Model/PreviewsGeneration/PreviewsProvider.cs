using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model.PreviewsGeneration
{
	/// <summary>
	/// Previews read by the previews generator and handed back as they are: nothing is written to
	/// or cached on the file system.
	/// </summary>
	[Export(typeof(IPreviewsProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class PreviewsProvider : IPreviewsProvider
	{
		private readonly IPreviewsGenerator mPreviewsGenerator;

		public IReadOnlyList<FileExtension> SupportedImageFormats => mPreviewsGenerator.SupportedImageFormats;

		[ImportingConstructor]
		public PreviewsProvider(IPreviewsGenerator previewsGenerator)
		{
			mPreviewsGenerator = previewsGenerator;
		}

		public async Task<ImageResult> GetThumbnailAsync(FilePath filePath, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			var thumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(filePath, cancellation, ThumbnailGenerationOptions.WithFlagsOnly(flags)).ConfigureAwait(false);
			return ToImageResult(thumbnailData);
		}

		public async Task<ImageResult> GetThumbnailAsync(ArchiveEntryPath archiveEntryPath, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			var thumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(archiveEntryPath, cancellation, ThumbnailGenerationOptions.WithFlagsOnly(flags)).ConfigureAwait(false);
			return ToImageResult(thumbnailData);
		}

		public Task<ThumbnailData> GetThumbnailAsync(Stream stream, FileExtension format, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			return mPreviewsGenerator.GenerateImageThumbnailPreviewAsync(stream, format, cancellation, flags);
		}

		public Task<GeneratePreviewResult> GetFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mPreviewsGenerator.GenerateFullSizePreviewForAsync(filePath, options, cancellation);
		}

		public Task<GeneratePreviewResult> GetFullSizeImageAsync(ArchiveEntryPath archiveEntryPath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mPreviewsGenerator.GenerateFullSizePreviewForAsync(archiveEntryPath, options, cancellation);
		}

		public Task<GeneratePreviewResult> GetFullSizeImageAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return mPreviewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, options, cancellation);
		}

		/// <summary>
		/// A source that has no image gives Missing; an image that could not be read gives a result
		/// without image.
		/// </summary>
		private static ImageResult ToImageResult(ThumbnailData thumbnailData)
		{
			if (thumbnailData.HasImage)
			{
				return new ImageResult(thumbnailData.Bitmap);
			}

			return thumbnailData.Status == GetThumbnailStatus.ImageNotAvailable ? ImageResult.Missing : new ImageResult(null);
		}
	}
}
