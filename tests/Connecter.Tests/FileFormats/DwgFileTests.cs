using System;
using System.Drawing;
using System.IO;
using System.Text;
using Sybelio.FileFormats.Dwg;
using Xunit;

namespace Connecter.Tests.FileFormats
{
    /// <summary>
    /// The preview extraction DwgFileReader does, run through DwgTumbnailReader (DwgFileReader
    /// itself has WPF signatures that Mono cannot load); the Bitmap is made as DwgFileReader makes it.
    /// </summary>
    public class DwgFileTests
    {
        private const int ImageStart = 80;

        /// <summary>
        /// A drawing whose preview table (found through the seeker at byte 13) lists a header
        /// entry, then the image entry.
        /// </summary>
        private static string WriteDwg(byte imageCode, byte[] image)
        {
            var bytes = new byte[ImageStart + image.Length];
            Encoding.ASCII.GetBytes("AC1018").CopyTo(bytes, 0);
            BitConverter.GetBytes(32).CopyTo(bytes, 13);      // table at 20 + 32
            var table = new BinaryWriter(new MemoryStream(bytes, 52, 19));
            table.Write((byte)2);
            table.Write((byte)1); table.Write(71); table.Write(9);
            table.Write(imageCode); table.Write(ImageStart); table.Write(image.Length);
            image.CopyTo(bytes, ImageStart);

            var path = CompoundFiles.TempPath(".dwg");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// A 2x2 24-bit device-independent bitmap: info header, then bottom-up rows padded to 4
        /// bytes (blue, green, red per pixel).
        /// </summary>
        private static byte[] Dib(Color color)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(40); w.Write(2); w.Write(2); w.Write((ushort)1); w.Write((ushort)24);
            w.Write(0); w.Write(16); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (var row = 0; row < 2; row++)
            {
                for (var x = 0; x < 2; x++)
                {
                    w.Write(color.B); w.Write(color.G); w.Write(color.R);
                }
                w.Write((ushort)0);
            }
            return stream.ToArray();
        }

        private static Color ReadPreviewPixel(string path)
        {
            Stream thumbStream;
            Assert.True(DwgTumbnailReader.TryReadToStream(path, out thumbStream));
            using (thumbStream)
            using (var bitmap = new Bitmap(thumbStream))
            {
                Assert.Equal(new Size(2, 2), bitmap.Size);
                return bitmap.GetPixel(0, 1);
            }
        }

        [Fact]
        public void ReadsTheBitmapPreviewOfADrawing()
        {
            var color = Color.FromArgb(255, 10, 120, 200);
            var path = WriteDwg(2, Dib(color));

            // A standalone BMP: file size and pixel offset match the 40-byte header and 16 pixel bytes.
            Stream thumbStream;
            Assert.True(DwgTumbnailReader.TryReadToStream(path, out thumbStream));
            var reader = new BinaryReader(thumbStream);
            Assert.Equal(0x4D42, reader.ReadUInt16());
            Assert.Equal(70u, reader.ReadUInt32());
            reader.ReadUInt32();
            Assert.Equal(54u, reader.ReadUInt32());

            Assert.Equal(color.ToArgb(), ReadPreviewPixel(path).ToArgb());
        }

        [Fact]
        public void ReadsThePngPreviewOfADrawing()
        {
            var path = WriteDwg(6, RevitFileTests.Png(Color.Blue));
            Assert.Equal(Color.Blue.ToArgb(), ReadPreviewPixel(path).ToArgb());
        }

        [Fact]
        public void ANullImageEntryReportsNoPreviewAndBrokenFilesAreInvalidData()
        {
            Stream thumbStream;
            Assert.False(DwgTumbnailReader.TryReadToStream(WriteDwg(3, new byte[8]), out thumbStream));

            var truncated = CompoundFiles.TempPath(".dwg");
            File.WriteAllBytes(truncated, new byte[10]);
            Assert.Throws<InvalidDataException>(() => DwgTumbnailReader.TryReadToStream(truncated, out thumbStream));

            var outside = WriteDwg(2, Dib(Color.Red));
            var bytes = File.ReadAllBytes(outside);
            BitConverter.GetBytes(5000).CopyTo(bytes, 52 + 11);   // image start past the end
            File.WriteAllBytes(outside, bytes);
            var ex = Assert.Throws<InvalidDataException>(() => DwgTumbnailReader.TryReadToStream(outside, out thumbStream));
            Assert.Contains("outside the dwg file", ex.InnerException.InnerException.Message);
        }
    }
}
