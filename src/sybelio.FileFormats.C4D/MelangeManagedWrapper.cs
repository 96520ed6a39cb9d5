/*
 * P/Invoke declarations for the native helper DLL, all cdecl with SetLastError. GetPreview returns
 * a FilePreview by value, which is later handed back by reference to DestroyPreview.
 * GetActiveRenderer reads a scene path and returns a C4DRenderer.
 */
using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.C4D
{
    internal static class MelangeManagedWrapper
    {        
        [DllImport("Sybelio.FileFormats.C4D.Native.dll", EntryPoint = "GetPreview", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FilePreview GetPreview(string filename);

        [DllImport("Sybelio.FileFormats.C4D.Native.dll", EntryPoint = "DestroyPreview", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyPreview(ref FilePreview preview);

        /// <summary>
        /// Returns the scene's active renderer by its fixed C4DRenderer number.
        /// </summary>
        [DllImport("Sybelio.FileFormats.C4D.Native.dll", EntryPoint = "GetActiveRenderer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern C4DRenderer GetActiveRenderer(string filename);
    }
}
