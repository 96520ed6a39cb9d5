using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Sybelio.FileFormats.Thumbnails
{
    /// <summary>
    /// Reads the thumbnail the operating system's shell keeps for a file, for formats no reader
    /// of ours decodes. Returns false when the shell has no thumbnail for the file (or there is no
    /// shell).
    /// </summary>
    public static class FileThumbnailReader
    {
        public static bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            thumbnail = null;
            var sideLength = GetSideLength(size);
            var hBitmap = IntPtr.Zero;

            try
            {
                var iid = typeof(IShellItemImageFactory).GUID;
                IShellItemImageFactory factory;
                if (SHCreateItemFromParsingName(filePath, IntPtr.Zero, ref iid, out factory) != 0 || factory == null)
                    return false;

                try
                {
                    if (factory.GetImage(new NativeSize { Width = sideLength, Height = sideLength }, ThumbnailOnly, out hBitmap) != 0)
                        return false;
                }
                finally
                {
                    Marshal.ReleaseComObject(factory);
                }

                var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                thumbnail = source;
                return true;
            }
            catch (Exception ex) when (ex is COMException || ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                    DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// The shell's thumbnail presets: 32, 96, 256 and 1024 pixels a side.
        /// </summary>
        private static int GetSideLength(ThumbnailSize size)
        {
            switch (size)
            {
                case ThumbnailSize.Small:
                    return 32;
                case ThumbnailSize.Medium:
                    return 96;
                case ThumbnailSize.Large:
                    return 256;
                default:
                    return 1024;
            }
        }

        private const int ThumbnailOnly = 0x08;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(NativeSize size, int flags, out IntPtr phbm);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(string path, IntPtr pbc, ref Guid riid, out IShellItemImageFactory factory);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
