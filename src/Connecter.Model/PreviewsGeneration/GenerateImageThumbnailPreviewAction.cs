/*
 * Picks the first preview reader, in enumeration order, that accepts the requested format and asks
 * it for a thumbnail. If no reader accepts the format, it returns ThumbnailData.NotReadable. The
 * params object supplies the stream, format, size, flags and cancellation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.PreviewsGeneration
{
	class GenerateImageThumbnailPreviewAction
	{
		private readonly IEnumerable<IImageFilePreviewReader> mPreviewReaders;
		private readonly GenerateImageThumbnailPreviewActionParams mParams;

		public GenerateImageThumbnailPreviewAction(IEnumerable<IImageFilePreviewReader> previewReaders, GenerateImageThumbnailPreviewActionParams prms)
		{
			this.mPreviewReaders = previewReaders;
			this.mParams = prms;
		}

		public async Task<ThumbnailData> ExecuteAsync()
		{
			foreach (var previewReader in this.mPreviewReaders)
			{
				if (!previewReader.CanReadImage(this.mParams.Format))
					continue;

				// Transparency is always ImageTransparencyOptions.Default here, so callers can't
				// choose it.
				var options = new ThumbnailGenerationOptions(this.mParams.PreviewThumbBigSide, this.mParams.Flags, ImageTransparencyOptions.Default);

				return await previewReader.ReadImageThumbnailAsync(this.mParams.Stream, this.mParams.Format, options, this.mParams.Cancellation)
					.ConfigureAwait(false);
			}

			return ThumbnailData.NotReadable;
		}
	}
}
