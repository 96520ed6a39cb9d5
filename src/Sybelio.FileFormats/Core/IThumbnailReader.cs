/*
 * Describes a thumbnail reader: it lists its extensions, receives the shared context through
 * Initialize, and reads a thumbnail at a requested size from a file path or a stream, as either a
 * GDI+ Bitmap or a WPF BitmapSource. Each read returns a bool alongside the out thumbnail.
 */
using System.Collections.Generic;
using Sybelio.FileFormats.Thumbnails;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace Sybelio.FileFormats.Core
{
	public interface IThumbnailReader
	{
		bool CanReadFromStream { get; }
		IEnumerable<string> SupportedExtensions { get; }
		void Initialize(IApplicationContext context);
		bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail);
        bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail);
        bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail);
        bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail);
    }
}
