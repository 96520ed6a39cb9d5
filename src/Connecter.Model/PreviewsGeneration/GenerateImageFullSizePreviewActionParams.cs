/*
 * Bundles the stream, format, options and cancellation token that
 * GenerateImageFullSizePreviewAction passes to its chosen reader; each value is set once, in the
 * constructor.
 */
using System.Threading;
using Connecter.IO;

namespace Connecter.Model.PreviewsGeneration
{
    using System.IO;

    internal class GenerateImageFullSizePreviewActionParams
	{
		/// <summary>
		/// Stored as given; this class neither opens nor disposes it.
		/// </summary>
		public Stream Stream { get; private set; }

		public FileExtension Format { get; private set; }

		public ImageGenerationOptions Options { get; private set; }

		public CancellationToken Cancellation { get; private set; }

		public GenerateImageFullSizePreviewActionParams(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
		{
			Stream = stream;
			Format = format;
			Options = options;
			Cancellation = cancellation;
		}
	}
}
