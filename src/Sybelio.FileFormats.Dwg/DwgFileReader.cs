/*
 * Exposes DWG thumbnail extraction to MEF as an IThumbnailReader, turning the embedded preview
 * image into either a GDI+ Bitmap or a frozen WPF BitmapSource. Each ReadThumbnail overload,
 * whether from a path or an open stream, asks DwgTumbnailReader for a stream holding only the
 * image, decodes it, and disposes that stream before returning. The result is true only when an
 * image was produced; read errors surface as an InvalidDataException rather than as false.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.Dwg
{	
	[Export(typeof(IThumbnailReader))]
	public class DwgFileReader : IDwgThumbnailReader
	{
		public bool CanReadFromStream
		{
			get { return true; }
		}

		public IEnumerable<string> SupportedExtensions
		{
			get { return new[] { ".dwg" }; }
		}

		public void Initialize(IApplicationContext context)
		{
		}
		
		public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
		{
			thumbnail = null;

			Stream thumbStream = null;
			if (DwgTumbnailReader.TryReadToStream(filePath, out thumbStream))
				using (thumbStream)
				using (var image = new Bitmap(thumbStream))
					thumbnail = new Bitmap(image);

			return thumbnail != null;
		}

		public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
		{
			thumbnail = null;
			
			Stream thumbStream = null;
			if (DwgTumbnailReader.TryReadToStream(filePath, out thumbStream))
				using (thumbStream)
					thumbnail = CreateBitmapSource(thumbStream);
			
			return thumbnail != null;
		}

		/// <summary>
		/// DwgTumbnailReader closes the caller's dwgStream when reading ends, so that stream cannot
		/// be reused afterwards.
		/// </summary>
		public bool ReadThumbnail(Stream dwgStream, ThumbnailSize size, out Bitmap thumbnail)
		{
			thumbnail = null;

			Stream thumbStream = null;
			if (DwgTumbnailReader.TryReadToStream(dwgStream, out thumbStream))
				using (thumbStream)
				using (var image = new Bitmap(thumbStream))
					thumbnail = new Bitmap(image);

			return thumbnail != null;
		}

		public bool ReadThumbnail(Stream dwgStream, ThumbnailSize size, out BitmapSource thumbnail)
		{
			thumbnail = null;
			
			Stream thumbStream = null;
			if (DwgTumbnailReader.TryReadToStream(dwgStream, out thumbStream))
				using (thumbStream)
					thumbnail = CreateBitmapSource(thumbStream);
			
			return thumbnail != null;
		}
		
		private BitmapSource CreateBitmapSource(Stream stream)
		{
			var source = new BitmapImage();
			
			source.BeginInit();
			source.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
			// OnLoad decodes the pixels during EndInit, so the caller can dispose the stream right
			// away; Freeze then lets other threads use the image.
			source.CacheOption = BitmapCacheOption.OnLoad;
			source.StreamSource = stream;
			source.EndInit();
			source.Freeze();
			
			return source;
		}
	}
}
