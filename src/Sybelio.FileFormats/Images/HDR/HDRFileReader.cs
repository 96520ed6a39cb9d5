using System;
using System.IO;
using System.Text;

namespace Sybelio.FileFormats.Images.HDR
{
    /// <summary>
    /// Reads Radiance RGBE (.hdr) images: a text header ending in a blank line, a resolution line
    /// ("-Y height +X width") and scanlines, either flat or run-length encoded per channel.
    /// </summary>
    public class HDRFileReader
    {
        public HDRReadPixelsResult ReadPixels(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ReadPixels(stream);
            }
        }

        public HDRReadPixelsResult ReadPixels(Stream stream)
        {
            var reader = new BinaryReader(stream);

            ReadHeader(reader);
            int width, height;
            ReadResolution(reader, out width, out height);

            var pixels = new byte[width * height * 3 * sizeof(float)];
            var scanline = new byte[width * 4];
            var rgb = new float[3];

            for (var y = 0; y < height; y++)
            {
                ReadScanline(reader, scanline, width);

                for (var x = 0; x < width; x++)
                {
                    RgbeToFloat(scanline, x * 4, rgb);
                    Buffer.BlockCopy(rgb, 0, pixels, ((y * width) + x) * 3 * sizeof(float), 3 * sizeof(float));
                }
            }

            return new HDRReadPixelsResult(width, height, pixels);
        }

        private static void ReadHeader(BinaryReader reader)
        {
            var magic = ReadLine(reader);
            if (!magic.StartsWith("#?"))
            {
                throw new InvalidDataException("Not a Radiance HDR file");
            }

            string line;
            while ((line = ReadLine(reader)).Length > 0)
            {
                if (line.StartsWith("FORMAT=") && line != "FORMAT=32-bit_rle_rgbe")
                {
                    throw new InvalidDataException("Unsupported HDR pixel format: " + line.Substring(7));
                }
            }
        }

        /// <summary>
        /// Only the standard orientation, rows top to bottom and columns left to right, is read.
        /// </summary>
        private static void ReadResolution(BinaryReader reader, out int width, out int height)
        {
            var parts = ReadLine(reader).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4 || parts[0] != "-Y" || parts[2] != "+X"
                || !int.TryParse(parts[1], out height) || !int.TryParse(parts[3], out width)
                || width <= 0 || height <= 0)
            {
                throw new InvalidDataException("Unsupported HDR resolution line");
            }
        }

        private static string ReadLine(BinaryReader reader)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = reader.BaseStream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    throw new EndOfStreamException("Unexpected end of HDR header");
                }
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A new-style RLE scanline starts with 2, 2 and the width in two bytes; each of the four
        /// channels then follows as runs (count above 128: one value repeated count - 128 times)
        /// and literals. Anything else is a flat scanline of RGBE quadruples.
        /// </summary>
        private static void ReadScanline(BinaryReader reader, byte[] scanline, int width)
        {
            var start = ReadExactly(reader, 4);

            bool isNewRle = width >= 8 && width < 0x8000 && start[0] == 2 && start[1] == 2 && (start[2] & 0x80) == 0;
            if (!isNewRle)
            {
                Buffer.BlockCopy(start, 0, scanline, 0, 4);
                var rest = ReadExactly(reader, (width - 1) * 4);
                Buffer.BlockCopy(rest, 0, scanline, 4, rest.Length);
                return;
            }

            if (((start[2] << 8) | start[3]) != width)
            {
                throw new InvalidDataException("HDR scanline width mismatch");
            }

            for (var channel = 0; channel < 4; channel++)
            {
                var x = 0;
                while (x < width)
                {
                    int count = reader.ReadByte();
                    if (count > 128)
                    {
                        count -= 128;
                        if (x + count > width)
                        {
                            throw new InvalidDataException("HDR run exceeds scanline");
                        }
                        var value = reader.ReadByte();
                        for (var i = 0; i < count; i++)
                        {
                            scanline[((x + i) * 4) + channel] = value;
                        }
                    }
                    else
                    {
                        if (count == 0 || x + count > width)
                        {
                            throw new InvalidDataException("Bad HDR literal run");
                        }
                        for (var i = 0; i < count; i++)
                        {
                            scanline[((x + i) * 4) + channel] = reader.ReadByte();
                        }
                    }
                    x += count;
                }
            }
        }

        private static byte[] ReadExactly(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException("Unexpected end of HDR pixel data");
            }
            return bytes;
        }

        /// <summary>
        /// Mantissas share the exponent byte: value = (mantissa + 0.5) * 2^(exponent - 136); an
        /// exponent of 0 is black.
        /// </summary>
        private static void RgbeToFloat(byte[] scanline, int offset, float[] rgb)
        {
            var e = scanline[offset + 3];
            if (e == 0)
            {
                rgb[0] = rgb[1] = rgb[2] = 0f;
                return;
            }

            var f = (float)Math.Pow(2, e - 136);
            rgb[0] = (scanline[offset] + 0.5f) * f;
            rgb[1] = (scanline[offset + 1] + 0.5f) * f;
            rgb[2] = (scanline[offset + 2] + 0.5f) * f;
        }
    }
}
