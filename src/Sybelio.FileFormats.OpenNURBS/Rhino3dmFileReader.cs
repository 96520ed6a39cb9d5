using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Thumbnails;
using sybelio.Presentation.WPF.Media;

namespace Sybelio.FileFormats.OpenNURBS
{
	[Export(typeof(IThumbnailReader))]
    public class Rhino3dmFileReader : IThumbnailReader
    {
        // Public methods.
        /// <summary>
        /// Gets a value that indicates whether the file format handler supports the ReadThumbnail 
        /// overloads that accept a Stream object. If the return value is false, 
        /// you must use the ReadThumbnail overloads that accept a file path.
        /// </summary>
		public bool CanReadFromStream
		{
			// Returning false tells the host to call only the file path overloads; the stream
			// overloads always report no thumbnail.
			get { return false; }
		}

		// Explicit interface definitions.
		IEnumerable<string> IThumbnailReader.SupportedExtensions
		{
			// Lists the file extension this reader handles, including the leading dot.
			get { return new string[] { ".3dm" }; }
		}
		/// <summary>
		/// The reader keeps no state, so the application context is not needed.
		/// </summary>
		void IThumbnailReader.Initialize(IApplicationContext context)
		{
		}
		/// <summary>
		/// Obtains a thumbnail from the document specified in the filePath parameter.
		/// </summary>
		/// <param name="filePath">The file path of the document from which to obtain the thumbnail.</param>
		/// <param name="size">The requested thumbnail's width/height, in pixels.</param>
		/// <param name="thumbnail">Receives the thumbnails as a bitmap. This object should be disposed of by the caller.</param>
		public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
		{
			// The helper returns a Win32 HBITMAP that this method then owns, or IntPtr.Zero when
			// the file has no embedded preview or cannot be read.
			IntPtr thumbnailHandle = Rhino3dmFileReaderNativeWrapper.GetPreview(filePath);
			if (thumbnailHandle != IntPtr.Zero)
			{
				try
				{
					// Image.FromHbitmap copies the pixels into a new GDI+ bitmap, so the native
					// handle is no longer needed once this returns.
					thumbnail = Image.FromHbitmap(thumbnailHandle);
				}
				finally
				{
					// Win32 HBITMAP
					NativeUtils.DeleteObject(thumbnailHandle);
				}
				return true;
			}

			thumbnail = null;
			return false;
		}
        /// <summary>
        /// Obtains a thumbnail from the document specified in the filePath parameter.
        /// </summary>
        /// <param name="filePath">The file path of the document from which to obtain the thumbnail.</param>
        /// <param name="size">The requested thumbnail's width/height, in pixels.</param>
        /// <param name="thumbnail">Receives the thumbnails as a BitmapSource.</param>
		public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
		{
			Bitmap bitmap = null;
			// The cast routes to the Bitmap overload, so the native call and HBITMAP cleanup
			// happen in one place.
			if (((IThumbnailReader)this).ReadThumbnail(filePath, size, out bitmap))
			{
				// Reached only when the Bitmap overload returned true, so bitmap is not null here.
				thumbnail = bitmap.ToBitmapSource();
				return true;
			}

			thumbnail = null;
			return false;
		}
        /// <summary>
        /// Obtains a thumbnail from a Stream object. Implement this method only if your format handler can read 
        /// thumbnails from streams, and return true from the format handler's CanReadFromStream property.
        /// </summary>
        /// <param name="stream">The stream containing the thumbnail.</param>
        /// <param name="size">The requested thumbnail's width/height, in pixels.</param>
        /// <param name="thumbnail">Receives the thumbnails as a bitmap.</param>
		public bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
		{
			// Streams are not supported, so this overload never produces a thumbnail.
			thumbnail = null;
			return false;
		}
        /// <summary>
        /// Obtains a thumbnail from a Stream object. Implement this method only if your format handler can read 
        /// thumbnails from streams, and return true from the CanReadFromStream property.
        /// </summary>
        /// <param name="stream">The stream containing the thumbnail.</param>
        /// <param name="size">The requested thumbnail's width/height, in pixels.</param>
        /// <param name="thumbnail">Receives the thumbnails as a BitmapSource.</param>
		public bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
		{
			thumbnail = null;
			return false;
		}
	}


	internal class Rhino3dmFileReaderNativeWrapper
	{
		/// <summary>
		/// With no CharSet given, the path is marshalled as an ANSI string, and Cdecl must match
		/// how the native export was built.
		/// </summary>
		[DllImport("Sybelio.FileFormats.OpenNURBS.Native.dll", EntryPoint = "GetPreview", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetPreview(string filePath);
	}
}
