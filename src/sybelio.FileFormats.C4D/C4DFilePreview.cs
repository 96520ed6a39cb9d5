/*
 * Wraps a preview image that a native library extracts from a scene file, exposing its size and
 * format and copying its pixels into managed memory on demand. CreatePreviewFromFile checks that
 * the file exists, then keeps the FilePreview struct returned by GetPreview. Pixels copies the
 * unmanaged buffer once and caches it. Dispose, or the finalizer, passes the struct back to
 * DestroyPreview and zeroes the dimensions so the instance then reads as empty. A shared Empty
 * instance has all-zero fields.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Sybelio.FileFormats.C4D.Exceptions;

namespace Sybelio.FileFormats.C4D
{
    public class C4DFilePreview : IDisposable
    {
        public static C4DFilePreview Empty => mEmpty.Value;       
        public static C4DFilePreview CreatePreviewFromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Cannot read preview for " + fileName + ". File doesn't exist!");

            var preview = new C4DFilePreview();
            preview.mPreview = MelangeManagedWrapper.GetPreview(fileName);

            return preview;
        }

        #region Private methods

        /// <summary>
        /// Copies PixelsSizeInBytes bytes from the native data pointer into a new array. A zero
        /// width or height returns an empty array without reading the pointer, and a copy failure
        /// is rethrown as C4DException with the original as inner exception.
        /// </summary>
        private static byte[] GetPixels(ref FilePreview p)
        {
            if (p.Width == 0 || p.Height == 0)
                return new byte[0];            

            int size = p.PixelsSizeInBytes;
            byte[] previewBuffer = new byte[size];

            try
            {
                Marshal.Copy(p.data, previewBuffer, 0, size);
            }
            catch (Exception ex)
            {
                throw new C4DException("Error while reading pixels!", ex);
            }

            return previewBuffer;
        }        

        #endregion Private methods             

        #region Private fields

        private bool mIsDisposed = false;

        private FilePreview mPreview;
        private byte[] mPixels;

        #endregion Private fields       

        #region Public properties  

        internal FilePreview NativePreview => mPreview;
             
        public ColorMode ColorMode => mPreview.ColorMode;

        public bool IsEmpty => (Width == 0 || Height == 0);

        public int Width => mPreview.Width;

        public int Height => mPreview.Height;

        public int BitsPerPixel => mPreview.BitsPerPixel;

        /// <summary>
        /// Integer division, so 24 bits gives 3 and 32 bits gives 4.
        /// </summary>
        public int BytesPerPixel => (BitsPerPixel / 8);

        public int PixelsSizeInBytes => mPreview.PixelsSizeInBytes;  
        
        /// <summary>
        /// No row padding is assumed: a 128-pixel-wide, 24-bit preview gives 128 * 3 = 384 bytes
        /// per row.
        /// </summary>
        public int Stride => (Width * BytesPerPixel);   

        public byte[] Pixels
        {
            get
            {
                // Cached after the first read; once a non-empty preview is disposed the cache
                // holds an empty array.
                if (mPixels == null)                
                    mPixels = GetPixels(ref mPreview);

                return mPixels;
            }
        }

        #endregion Public properties   

        #region Constructors

        private C4DFilePreview()
        { }        

        #endregion Constructors

        #region Public methods

        public byte[] GetPixelColor(int x, int y)
        {
            if (IsEmpty)
                return new byte[0];

            var color = new byte[3];

            // Three bytes per pixel in row-major order: for x = 2, y = 1 and width 4 the index is
            // (2 + 4) * 3 = 18.
            int index = ((x + (y * mPreview.Width)) * 3);

            color[0] = Pixels[index];
            color[1] = Pixels[index + 1];
            color[2] = Pixels[index + 2];

            return color;
        }

        public void Dispose()
        {
            if (mIsDisposed)
                return;

            // The flag is set before the native release, so a repeated call returns at once.
            GC.SuppressFinalize(this);
            mIsDisposed = true;

            // Empty previews never reach DestroyPreview.
            if (!IsEmpty)
            {
                MelangeManagedWrapper.DestroyPreview(ref mPreview);

                mPreview.Width = 0;
                mPreview.Height = 0;
                mPreview.PixelsSizeInBytes = 0;
                mPreview.PixelsSizeInBytes = 0;
                mPreview.ColorMode = ColorMode.ColorMode_None;
             
                mPixels = new byte[0];
            }
        }          

        #endregion Public methods

        #region Destructor

        ~C4DFilePreview()
        {
            Dispose();
        }

        #endregion Destructor

        #region Static fields

        /// <summary>
        /// The Lazy is thread-safe, so concurrent first reads of Empty share one instance.
        /// </summary>
        private static Lazy<C4DFilePreview> mEmpty = new Lazy<C4DFilePreview>(() => new C4DFilePreview(), true);

        #endregion Static fields
    }
}
