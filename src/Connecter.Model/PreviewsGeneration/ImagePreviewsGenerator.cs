/*
 * Exposes image preview generation as a shared MEF part. It gathers every exported
 * IImageFilePreviewReader, advertises their combined extensions, and hands each request to a
 * one-shot action object that picks a reader. Path-based overloads open the file inside a
 * thread-pool task and forward to the stream-based overloads. The thumbnail size is read from
 * settings at construction and refreshed when the settings manager raises a matching change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Model.PreviewsGeneration
{
	[Export(typeof(IImagePreviewsGenerator))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ImagePreviewsGenerator : IImagePreviewsGenerator
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly ImmutableArray<IImageFilePreviewReader> mPreviewReaders;
		private int mPreviewThumbBigSide;


		public IReadOnlyList<FileExtension> SupportedImageFormats { get; private set; }


		[ImportingConstructor]
		public ImagePreviewsGenerator(
			IFileSystem fileSystem,
			ISettingsManager settingsManager,
			[ImportMany]IEnumerable<IImageFilePreviewReader> readers)
		{
			this.mFileSystem = fileSystem;
			this.mSettingsManager = settingsManager;

			this.mPreviewReaders = readers.ToImmutableArray();
			// Extensions are concatenated in reader order with no de-duplication, so two readers
			// handling the same extension list it twice.
			this.SupportedImageFormats = this.mPreviewReaders.SelectMany(r => r.SupportedImageExtensions).ToImmutableArray();

			// The size is cached so each thumbnail request uses it without querying settings, and
			// the handler below keeps it current.
			this.mPreviewThumbBigSide = this.mSettingsManager.ItemThumbnailsMaxSize;
			this.mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
		}


		public Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(FilePath filePath, CancellationToken cancellation, ThumbnailGenerationFlags flags)
		{
			return Task.Run(async () =>
			{
				// The stream stays open until the awaited generation finishes, then is disposed.
				// The token given to Task.Run only stops the work from starting if it is already
				// cancelled.
				using (var stream = this.mFileSystem.OpenFileStreamForReading(filePath))
				{
					return await this.GenerateImageThumbnailPreviewAsync(stream, filePath.FileExtension, cancellation, flags)
						.ConfigureAwait(false);
				}
			}, cancellation);
		}

		public Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
		{
			return Task.Run(async () =>
			{
				using (var stream = this.mFileSystem.OpenFileStreamForReading(filePath))
				{
					return await this.GenerateImageFullSizePreviewAsync(stream, filePath.FileExtension, options, cancellation)
						.ConfigureAwait(false);
				}
			}, cancellation);
		}


		public async Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			var action = new GenerateImageFullSizePreviewAction(this.mPreviewReaders, new GenerateImageFullSizePreviewActionParams(stream, format, options, cancellation));
			return await action.ExecuteAsync()
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Flags default to Quality, and the size comes from the cached field rather than from the
		/// caller.
		/// </summary>
		public async Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(Stream stream, FileExtension format, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
		{
			var action = new GenerateImageThumbnailPreviewAction(this.mPreviewReaders, 
				new GenerateImageThumbnailPreviewActionParams(stream, format, this.mPreviewThumbBigSide, flags, cancellation));
			return await action.ExecuteAsync()
				.ConfigureAwait(false);
		}

		private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
		{
			switch (e.Value)
			{
				// Only a change whose value is 47 reloads the size. Any other value leaves it
				// unchanged.
				case 47:
					this.mPreviewThumbBigSide = this.mSettingsManager.ItemThumbnailsMaxSize;
					break;
			}
		}
	}
}
