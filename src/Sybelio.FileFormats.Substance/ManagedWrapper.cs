/*
 * Declares the entry points of a native library that reads material metadata and renders output
 * images, from either a file path or an in-memory byte buffer. Every call uses the C calling
 * convention. Strings cross as ANSI character pointers, which is the default when no character set
 * is given. Structures returned by the metadata and multi-image calls are passed back by value to
 * the release function that takes their type.
 */
using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.Substance
{
    static class ManagedWrapper
    {
        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static SBSFileMetadataNative GetMaterials(
            string filename,
            SBSMaterialOptions options);

        /// <summary>
        /// The array is pinned and passed as a pointer to its first byte, so count must give how
        /// many bytes the native side may read.
        /// </summary>
        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static SBSFileMetadataNative GetMaterialsFromBytes(
            byte[] data,
            int count,
            SBSMaterialOptions options);

        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static SBSOutputImageNative GetOutputImage(
            string fileName,
            uint outputID,
            int width,
            int height,
            SBSPixelFormat imageFormat,
            int coresCount);

        /// <summary>
        /// inputs is passed as a pointer to its first element with no length attached, so
        /// inputsCount carries the element count. The bool crosses as a four-byte value by default.
        /// </summary>
        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static GetSBSOutputImagesResult GetOutputImages(
            string fileName,
            string packageURL,
            SBSPixelFormat imageFormat,
            int width,
            int height,
            SBSWorkflowType workflowType,
            int coresCount,
            string presetLabel,
            int randomSeed,
            int inputsCount,
            [MarshalAs(UnmanagedType.LPArray)] SBSMaterialInputNative[] inputs,
            bool returnOutputs);

        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static GetSBSOutputImagesResult GetOutputImagesFromBytes(
            byte[] data,
            int count,
            string packageURL,
            SBSPixelFormat imageFormat,
            int width,
            int height,
            SBSWorkflowType workflowType,
            int coresCount,
            string presetLabel,
            int randomSeed,
            int inputsCount,
            [MarshalAs(UnmanagedType.LPArray)] SBSMaterialInputNative[] inputs,
            bool returnOutputs);

        /// <summary>
        /// Takes the structure that GetMaterials or GetMaterialsFromBytes returned. Because
        /// SetLastError is set, Marshal.GetLastWin32Error can be read after any of these calls.
        /// </summary>
        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static void ReleaseResult(SBSFileMetadataNative result);

        [DllImport("Sybelio.FileFormats.Substance.Native.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public extern static void ReleaseOutputImages(GetSBSOutputImagesResult outputIm);
    }
}
