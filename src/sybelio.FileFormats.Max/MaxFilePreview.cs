/*
 * Decodes raw thumbnail bytes into a frozen WPF bitmap. Width is taken from byte 14 and height
 * from byte 16, pixel data starts at offset 106, and each pixel has three bytes. Rows are padded
 * to four bytes and stored bottom-up. CreateBitmapSource builds a preview and returns null when
 * the data runs out before every pixel is read.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Sybelio.FileFormats.Max
{
    internal class MaxFilePreview
    {
        public static BitmapSource CreateBitmapSource(byte[] thumbbytes)
        {
            var preview = new MaxFilePreview(thumbbytes);
            if (preview.IsEmpty)
                return null;
            return preview.ToBitmapSource();
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public byte[] Pixels { get; private set; }
        public bool IsEmpty { get; private set; }

        public MaxFilePreview(byte[] thumbbytes)
        {
            ConvertBytes(thumbbytes);
        }

        public BitmapSource ToBitmapSource()
        {
            var writeableBitmap = new WriteableBitmap(Width, Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32, null);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, Width, Height), Pixels, Stride, 0);
            // Freeze makes the bitmap read-only, so it can be passed from the worker thread to the
            // UI thread.
            writeableBitmap.Freeze();

            return writeableBitmap;
        }

        private void ConvertBytes(byte[] thumbbytes)
        {
            int width  = thumbbytes[14];
            int height = thumbbytes[16];
            int channel = 3;
            int start = 106;
            int minPix = 30;
            int maxHW = 128;
            int trail = 6;
            int pixelBytesLength = thumbbytes.Length - start - trail;
            bool noWidth = width == 0;
            bool noHeight = height == 0;
            if (width == 0 || height == 0) 
            {
                // Guesses the missing dimension, and the last i whose test passes decides the
                // result. For example, with 49152 pixel bytes and width 0, the test passes for i =
                // 64, 32, 16, 8 and 4 but fails for i = 2 (64 < 60 is false). Width therefore ends
                // at 256 and height at 49152/256/3 = 64.
                for (int i=64; i>=2; i/=2)
                {
                    if (pixelBytesLength / (maxHW * i) / channel < minPix * i)
                    {
                        if (noWidth)
                        {
                            width = maxHW * (i / 2);
                            height = pixelBytesLength / width / channel;
                        }
                        else if (noHeight)
                        {
                            height = maxHW * (i / 2);
                            width = pixelBytesLength / height / channel;
                        }
                    }
                }
            }

            // Source rows are padded to a multiple of 4 bytes. For example, width 5 gives 15
            // bytes, padded to 16, so 1 byte is skipped after each row.
            int pad = width * channel;
            if (pad % 4 != 0)
                pad += 4 - pad % 4;
            int skipBytes = pad - width * 3;
            int lenBytes = thumbbytes.Length;
            int bitmapBytesLength = width * height * 4;
            byte[] bitmapBytes = new byte[bitmapBytesLength];
            int p = start;
            for (int r = 0; r < height; r++) 
            {
                for (int c = 0; c < width; c++) 
                {
                    // When the data runs out, IsEmpty is set and the method returns before any
                    // size or pixel property is assigned.
                    if (p >= lenBytes) {
                        IsEmpty = true;
                        return;
                    }
                    // Source rows are stored bottom-up, so source row r goes to destination row
                    // height - r - 1, making the bitmap top-down.
                    int br = height - r - 1;
                    int bp = (c + br * width) * 4;
                    // The three source bytes are copied in their stored order into the first three
                    // bytes of each 4-byte Pbgra32 pixel.
                    bitmapBytes[bp++] = thumbbytes[p++];
                    bitmapBytes[bp++] = thumbbytes[p++];
                    bitmapBytes[bp++] = thumbbytes[p++];
                    bitmapBytes[bp++] = 255;       // A
                }
                p += skipBytes;
            }

            Width      = width;
            Height     = height;
            Stride     = width * 4;
            Pixels     = bitmapBytes;
            IsEmpty    = false;
        }
    }
}
