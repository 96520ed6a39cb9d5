/*
 * Holds thumbnail image bytes together with the FileExtension that names their format.
 */
using Connecter.IO;

namespace Connecter.Model.Items
{
	public class VersionPreviewThumbnailData
	{
		public byte[] ImageData { get; private set; }
		public FileExtension Format { get; private set; }

		public VersionPreviewThumbnailData(byte[] imageData, FileExtension format)
		{
			ImageData = imageData;
			Format = format;
		}
	}
}
