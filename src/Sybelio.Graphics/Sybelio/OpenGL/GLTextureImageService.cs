/*
 * Static helpers that move pixel data between GDI+ bitmaps, WPF BitmapSource objects and raw byte
 * arrays: inverting colours, converting formats, building a bitmap from bytes and reversing row
 * order. Each LockBits call is paired with UnlockBits in a finally block, so the bitmap is
 * released even if copying throws. Byte arrays follow the locked layout, four bytes per pixel in
 * blue, green, red, alpha order for the 32bpp formats used here.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Sybelio.OpenGL
{
    public static class GLTextureImageService
    {
        /// <summary>
        /// Locks as 32bppArgb whatever the source format, so bytesPerPixel below is 4 and each row
        /// is width × 4 bytes.
        /// </summary>
        public static Bitmap CreateImageWithInvertPixelColors(Bitmap bmp)
        {
            byte[] imageData = null;
            byte[] newImageData = null;
            // Bmp object acquires a lock on the image
            BitmapData data = bmp.LockBits(new Rectangle(System.Drawing.Point.Empty, bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Save image data to a byte array for manipulating
                var byteCount = data.Stride * data.Height;
                imageData = new byte[byteCount];
                Marshal.Copy(data.Scan0, imageData, 0, byteCount);
            }
            finally
            {
                bmp.UnlockBits(data); // Release image lock
            }
            // Create image data for new image
            newImageData = new byte[imageData.Length];

            // Get the number of bytes used per pixel, assuming a standard pixel format
            var bytesPerPixel = Image.GetPixelFormatSize(data.PixelFormat) / 8;
            for (var y = 0; y < bmp.Height; y++)
            {
                // Seek to position in memory
                var sourcePos = y * bmp.Width * bytesPerPixel;
                for (var x = 0; x < bmp.Width; x++)
                {
                    // Assuming 32bbp image, b, g, r, a -- skip the 'a'
                    for (var p = 0; p < bytesPerPixel - 1; p++)
                    {
                        // Bitwise NOT gives 255 − value. A pixel stored as B 10, G 200, R 0, A 255
                        // becomes 245, 55, 255, 255.
                        newImageData[sourcePos] = (byte)~imageData[sourcePos];
                        sourcePos++;
                    }
                    // Copy the 'a' value
                    newImageData[sourcePos] = imageData[sourcePos];
                    sourcePos++;
                }
            }

            // The result is built from the new array, so the input bitmap is left unchanged.
            return CreateBitmapFromPixelData(newImageData, bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
        }

        public static Bitmap CreateBitmapFromBitmapSource(BitmapSource bmpSource)
        {
            var bmp = new Bitmap(bmpSource.PixelWidth, bmpSource.PixelHeight, PixelFormat.Format32bppPArgb);
            var data = bmp.LockBits(new Rectangle(System.Drawing.Point.Empty, bmp.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);

            try
            {
                // Pbgra32 has the same premultiplied BGRA byte layout as Format32bppPArgb, so
                // pixels copy straight into the locked buffer. Int32Rect.Empty copies the whole
                // image.
                var converted = new FormatConvertedBitmap(bmpSource, System.Windows.Media.PixelFormats.Pbgra32, null, 0);
                converted.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }

        public static Bitmap CreateBitmapFromPixelData(byte[] pixelData, int width, int height, PixelFormat pixelFormat)
        {
            var bmp = new Bitmap(width, height, pixelFormat);
            var rect = new Rectangle(0, 0, width, height);
            var bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, bmp.PixelFormat);

            try
            {
                // Copies Stride × Height bytes, so pixelData must hold at least that many, laid
                // out with the bitmap's stride and the given pixel format.
                Marshal.Copy(pixelData, 0, bmpData.Scan0, bmpData.Stride * bmp.Height);
            }
            finally
            {
                // Unlock the bits.
                bmp.UnlockBits(bmpData);
            }
            return bmp;
        }

        public static byte[] FlipYAxis(Bitmap bmp)
        {
            // Locking as 32bppArgb means the returned bytes are BGRA, four per pixel.
            var bitmapData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                return FlipYAxis(bitmapData);
            }
            finally
            {
                bmp.UnlockBits(bitmapData);
            }
        }

        public static byte[] FlipYAxis(BitmapData bitmapData)
        {
            var bytesCount = bitmapData.Stride * bitmapData.Height;
            var bytes = new byte[bytesCount];
            Marshal.Copy(bitmapData.Scan0, bytes, 0, bytesCount);

            var bytesPerPixel = Image.GetPixelFormatSize(bitmapData.PixelFormat) / 8;
            var newBuffer = new byte[bytes.Length];

            for (var rows = 0; rows < bitmapData.Height; ++rows)
            {
                // Row r moves to row Height − 1 − r. For Height 3, row 0 goes to row 2 and row 1
                // stays in place.
                var index = bitmapData.Height - rows - 1;
                // Offsets use Width × bytesPerPixel, so rows are treated as packed; with a 32bpp
                // lock this equals the stride.
                var sourcePosition = rows * bitmapData.Width * bytesPerPixel;
                var desPosition = index * bitmapData.Width * bytesPerPixel;
                for (var col = 0; col < bitmapData.Width; ++col)
                {
                    for (var x = 0; x < bytesPerPixel; ++x)
                    {
                        newBuffer[desPosition++] = bytes[sourcePosition++];
                    }
                }
            }

            return newBuffer;
        }

        /// <summary>
        /// LockBits runs on the worker thread, so bmp must not be used elsewhere until the task
        /// completes.
        /// </summary>
        public static Task<byte[]> FlipYAxisAsync(Bitmap bmp)
        {
            return Task.Run(() =>
            {
                return FlipYAxis(bmp);
            });
        }

        /// <summary>
        /// The bits must stay locked until the task completes, because the copy reads from Scan0 on
        /// the worker thread.
        /// </summary>
        public static Task<byte[]> FlipYAxisAsync(BitmapData bitmapData)
        {
            return Task.Run(() =>
            {
                return FlipYAxis(bitmapData);
            });
        }
    }
}
