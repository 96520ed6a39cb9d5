namespace sybelio.Media
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reads Truevision TGA images, which the WPF decoders do not read: color-mapped, true-color
    /// and grayscale, plain or run-length encoded, at 8, 15, 16, 24 or 32 bits per pixel.
    /// </summary>
    public static class TargaImage
    {
        private const int HeaderSize = 18;

        /// <summary>
        /// Decodes the image from the stream's current position into a 32 bpp ARGB bitmap.
        /// </summary>
        public static Bitmap LoadTargaImage(Stream stream)
        {
            var reader = new BinaryReader(stream);

            byte[] header = reader.ReadBytes(HeaderSize);
            if (header.Length < HeaderSize)
                throw new InvalidDataException("The TGA header is incomplete");

            int idLength = header[0];
            int colorMapType = header[1];
            int imageType = header[2];
            int colorMapFirst = BitConverter.ToUInt16(header, 3);
            int colorMapLength = BitConverter.ToUInt16(header, 5);
            int colorMapEntryBits = header[7];
            int width = BitConverter.ToUInt16(header, 12);
            int height = BitConverter.ToUInt16(header, 14);
            int pixelBits = header[16];
            int descriptor = header[17];

            bool isRle = imageType >= 9;
            int baseType = isRle ? imageType - 8 : imageType;
            if (baseType < 1 || baseType > 3)
                throw new NotSupportedException("Unsupported TGA image type " + imageType);
            if (width == 0 || height == 0)
                throw new InvalidDataException("The TGA image has no pixels");

            reader.ReadBytes(idLength);

            int[] palette = null;
            if (colorMapType == 1)
            {
                palette = new int[colorMapFirst + colorMapLength];
                for (int i = 0; i < colorMapLength; i++)
                {
                    palette[colorMapFirst + i] = ReadColor(reader, colorMapEntryBits, false);
                }
            }
            if (baseType == 1 && palette == null)
                throw new InvalidDataException("The color-mapped TGA image has no color map");

            int alphaBits = descriptor & 0x0F;
            int pixelCount = width * height;
            var pixels = new int[pixelCount];

            int index = 0;
            while (index < pixelCount)
            {
                int runLength = 1;
                bool isRepeat = false;
                if (isRle)
                {
                    int packet = reader.ReadByte();
                    runLength = (packet & 0x7F) + 1;
                    isRepeat = (packet & 0x80) != 0;
                }

                int color = 0;
                for (int i = 0; i < runLength && index < pixelCount; i++)
                {
                    if (i == 0 || !isRepeat)
                    {
                        color = ReadPixel(reader, baseType, pixelBits, palette, alphaBits);
                    }
                    pixels[index++] = color;
                }
            }

            return CreateBitmap(pixels, width, height, (descriptor & 0x20) != 0, (descriptor & 0x10) != 0);
        }

        private static int ReadPixel(BinaryReader reader, int baseType, int pixelBits, int[] palette, int alphaBits)
        {
            switch (baseType)
            {
                case 1:
                    int colorIndex = pixelBits <= 8 ? reader.ReadByte() : reader.ReadUInt16();
                    return palette[colorIndex];
                case 3:
                    int gray = pixelBits == 16 ? reader.ReadUInt16() & 0xFF : reader.ReadByte();
                    return unchecked((int)0xFF000000) | (gray << 16) | (gray << 8) | gray;
                default:
                    return ReadColor(reader, pixelBits, pixelBits == 32 && alphaBits > 0);
            }
        }

        /// <summary>
        /// Reads a BGR(A) color as ARGB. Without alpha bits in use the color is opaque.
        /// </summary>
        private static int ReadColor(BinaryReader reader, int bits, bool useAlpha)
        {
            switch (bits)
            {
                case 15:
                case 16:
                    int value = reader.ReadUInt16();
                    int r = (value >> 10) & 0x1F;
                    int g = (value >> 5) & 0x1F;
                    int b = value & 0x1F;
                    return unchecked((int)0xFF000000) | (Expand5(r) << 16) | (Expand5(g) << 8) | Expand5(b);
                case 24:
                    byte[] bgr = reader.ReadBytes(3);
                    return unchecked((int)0xFF000000) | (bgr[2] << 16) | (bgr[1] << 8) | bgr[0];
                case 32:
                    byte[] bgra = reader.ReadBytes(4);
                    int alpha = useAlpha ? bgra[3] : 0xFF;
                    return (alpha << 24) | (bgra[2] << 16) | (bgra[1] << 8) | bgra[0];
                default:
                    throw new NotSupportedException("Unsupported TGA pixel depth " + bits);
            }
        }

        private static int Expand5(int value)
        {
            return (value << 3) | (value >> 2);
        }

        /// <summary>
        /// TGA rows run bottom to top unless the descriptor says top to bottom, and left to right
        /// unless it says right to left; the bitmap is filled top-left first.
        /// </summary>
        private static Bitmap CreateBitmap(int[] pixels, int width, int height, bool isTopOrigin, bool isRightOrigin)
        {
            var ordered = new int[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                int sourceRow = isTopOrigin ? y : height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    int sourceColumn = isRightOrigin ? width - 1 - x : x;
                    ordered[y * width + x] = pixels[sourceRow * width + sourceColumn];
                }
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(ordered, y * width, data.Scan0 + y * data.Stride, width);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }
    }
}
