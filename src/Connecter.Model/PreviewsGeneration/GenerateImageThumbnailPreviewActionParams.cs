/*
 * Bundles the inputs of one thumbnail request so GenerateImageThumbnailPreviewAction can carry
 * them as a unit. The constructor is the only place that sets the properties.
 */
using System.IO;
using System.Threading;
using Connecter.IO;

namespace Connecter.Model.PreviewsGeneration
{
	internal class GenerateImageThumbnailPreviewActionParams
	{
		/// <summary>
		/// The stream is neither opened nor disposed here. In ImagePreviewsGenerator's path-based
		/// overload, the caller's using block disposes it after generation.
		/// </summary>
		public Stream Stream { get; private set; }
		public FileExtension Format { get; private set; }
		public int PreviewThumbBigSide { get; private set; }
		public ThumbnailGenerationFlags Flags { get; private set; }
		public CancellationToken Cancellation { get; private set; }

		public GenerateImageThumbnailPreviewActionParams(Stream stream, FileExtension format, int previewThumbBigSide, ThumbnailGenerationFlags flags, CancellationToken cancellation)
		{
			this.Stream = stream;
			this.Format = format;
			this.PreviewThumbBigSide = previewThumbBigSide;
			this.Flags = flags;
			this.Cancellation = cancellation;
		}
	}
}
