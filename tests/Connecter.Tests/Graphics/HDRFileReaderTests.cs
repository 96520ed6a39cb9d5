using System;
using System.IO;
using System.Text;
using Sybelio.FileFormats.Images.HDR;
using Xunit;

namespace Connecter.Tests.Graphics
{
    public class HDRFileReaderTests
    {
        private static byte[] Header(string resolution)
        {
            return Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n" + resolution + "\n");
        }

        private static float[] ToFloats(byte[] pixels)
        {
            var floats = new float[pixels.Length / sizeof(float)];
            Buffer.BlockCopy(pixels, 0, floats, 0, pixels.Length);
            return floats;
        }

        [Fact]
        public void ReadsRunLengthAndFlatScanlinesIntoFloatRgb()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hdr");
            using (var ms = new MemoryStream())
            {
                var header = Header("-Y 2 +X 8");
                ms.Write(header, 0, header.Length);
                // Row 0, run-length encoded per channel: R is a run of 128, G a literal of 8
                // values, B a run of 0, E a run of 129 (scale 2^-7).
                ms.Write(new byte[] { 2, 2, 0, 8 }, 0, 4);
                ms.Write(new byte[] { 128 + 8, 128 }, 0, 2);
                ms.Write(new byte[] { 8, 0, 16, 32, 48, 64, 80, 96, 112 }, 0, 9);
                ms.Write(new byte[] { 128 + 8, 0 }, 0, 2);
                ms.Write(new byte[] { 128 + 8, 129 }, 0, 2);
                // Row 1, flat RGBE: the first pixel has exponent 0 (black), the rest 128 + 1.
                ms.Write(new byte[] { 255, 255, 255, 0 }, 0, 4);
                for (var i = 1; i < 8; i++)
                {
                    ms.Write(new byte[] { 64, 0, 0, 129 }, 0, 4);
                }
                File.WriteAllBytes(path, ms.ToArray());
            }

            try
            {
                var result = new HDRFileReader().ReadPixels(path);

                Assert.Equal(8, result.Width);
                Assert.Equal(2, result.Height);
                Assert.Equal(8 * 2 * 3 * sizeof(float), result.Pixels.Length);

                var f = ToFloats(result.Pixels);
                // (128 + 0.5) * 2^(129 - 136)
                Assert.Equal(128.5f / 128f, f[0], 5);
                Assert.Equal(0.5f / 128f, f[1], 5);
                Assert.Equal(0.5f / 128f, f[2], 5);
                // Pixel 3 of row 0: G literal 48.
                Assert.Equal(48.5f / 128f, f[3 * 3 + 1], 5);
                // Row 1 starts at float 24: exponent 0 gives black.
                Assert.Equal(0f, f[24]);
                Assert.Equal(64.5f / 128f, f[27], 5);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RejectsFilesItCannotRead()
        {
            Assert.Throws<InvalidDataException>(() =>
                new HDRFileReader().ReadPixels(new MemoryStream(Encoding.ASCII.GetBytes("P6\n2 2\n255\n"))));

            // Rows stored bottom to top are not read.
            Assert.Throws<InvalidDataException>(() =>
                new HDRFileReader().ReadPixels(new MemoryStream(Header("+Y 2 +X 8"))));

            // A scanline that ends early.
            var truncated = new MemoryStream();
            var header = Header("-Y 1 +X 2");
            truncated.Write(header, 0, header.Length);
            truncated.Write(new byte[] { 1, 2, 3, 128 }, 0, 4);
            truncated.Position = 0;
            Assert.Throws<EndOfStreamException>(() => new HDRFileReader().ReadPixels(truncated));
        }
    }
}
