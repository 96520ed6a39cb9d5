/*
 * Convenience overloads over IImageFilesManager that fill in defaults (an empty extension,
 * CancellationToken.None) or adapt inputs (bytes to a stream, an item to its extension) before
 * calling the manager's own methods.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
	public static class IImageFilesManagerExtensions
	{
		public static Task<ActionResult<ImageInfo>> GetImageInfoAsync(this IImageFilesManager imageFilesManager, Stream stream, CancellationToken cancellation)
		{
			// A raw stream has no known extension, so FileExtension.Empty is passed.
			return imageFilesManager.GetImageInfoAsync(stream, FileExtension.Empty, cancellation);
		}

		/// <summary>
		/// Checks if a file is a supported image type, for which we can display a preview
		/// </summary>
		public static bool IsImage(this IImageFilesManager imageFilesManager, IBaseItem item)
		{
		    // Only the item's Extension is checked, and a null item throws before the manager is
		    // called.
		    return imageFilesManager.IsImage(item.Extension);
		}

		public static Task<Size> GetImageSizeAsync(this IImageFilesManager imageFilesManager, byte[] previewBytes)
		{
			return GetImageSizeAsync(imageFilesManager, previewBytes, CancellationToken.None);
		}

		public static Task<ReadMetadataFromFileResult<Size>> GetImageSizeAsync(this IImageFilesManager imageFilesManager, FilePath filePath)
		{
			return imageFilesManager.GetImageSizeAsync(filePath, CancellationToken.None);
		}

		public static async Task<Size> GetImageSizeAsync(this IImageFilesManager imageFilesManager, byte[] previewBytes, CancellationToken cancellation)
		{
			using (var stream = previewBytes.ToMemoryStream())
			{
			    // The await stays inside the using block so the stream is disposed only after the
			    // size has been read.
			    return await imageFilesManager.GetImageSizeAsync(stream, cancellation).ConfigureAwait(false);
			}
		}
	}
}
