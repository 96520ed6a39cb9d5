/*
 * Chooses how version content is stored: preview data and files whose extension is on the
 * preview-supported list stay uncompressed, and every other extension is compressed.
 */
using Connecter.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class ContentStoragePolicy
	{
		public static ContentStorageOptions PreviewStorageOptions = ContentStorageOptions.NotCompressed;

		public static ContentStorageOptions GetStorageOptions(FileExtension fileExtension)
		{
			if (VersionPreviewPolicy.IsFormatSupported(fileExtension))
			{
				return ContentStorageOptions.NotCompressed;
			}

			return ContentStorageOptions.Compressed;
		}
	}
}
