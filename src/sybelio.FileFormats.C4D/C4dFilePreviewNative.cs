/*
 * Holds a preview image's color mode, size, bit depth, byte count and an unmanaged pixel pointer
 * for interop.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.C4D
{
	/// <summary>
	/// Sequential layout keeps the fields in declared order when marshaled.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct C4dFilePreviewNative
	{
		public ColorMode ColorMode;
		public int Width;
		public int Height;
		public int BitsPerPixel;
		public int PixelsSizeInBytes;
		public IntPtr data;

	}


}
