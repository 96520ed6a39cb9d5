using System;
using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.OpenNURBS
{
    /// <summary>
    /// Win32 calls the reader needs on the handles the native helper hands back.
    /// </summary>
    internal static class NativeUtils
    {
        /// <summary>
        /// Frees a GDI object such as an HBITMAP.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
