/*
 * Bundles the inputs of GenerateSBSARThumbnailAction: the archive file, the size to render, the
 * source size reported with the result, and the cancellation token. The values are fixed at
 * construction.
 */
using System.Threading;
using Connecter.IO;

using DrawingSize = System.Drawing.Size;

namespace Connecter.Components.ModelsVisualizer
{
	internal class GenerateSBSARThumbnailActionParams
	{
		public FilePath FilePath { get; private set; }
		public CancellationToken Cancellation { get; private set; }
		public DrawingSize ThumbnailSize { get; private set; }
		public DrawingSize OriginalImageSize { get; private set; }

		public GenerateSBSARThumbnailActionParams(
			FilePath filePath, DrawingSize thumbnailSize, DrawingSize originalImageSize,
			CancellationToken cancellation)
		{
			FilePath = filePath;
			ThumbnailSize = thumbnailSize;
			OriginalImageSize = originalImageSize;
			Cancellation = cancellation;
		}
	}
}
