using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Sybelio.FileFormats.Revit;
using Xunit;

namespace Connecter.Tests.FileFormats
{
    /// <summary>
    /// The version and thumbnail reading RevitFileReader does, run through the readers it calls
    /// (RevitFileReader itself has WPF signatures that Mono cannot load).
    /// </summary>
    public class RevitFileTests
    {
        internal static byte[] Png(Color color)
        {
            using (var bitmap = new Bitmap(2, 2))
            using (var stream = new MemoryStream())
            {
                for (var x = 0; x < 2; x++)
                    for (var y = 0; y < 2; y++)
                        bitmap.SetPixel(x, y, color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static string WriteRevitFile(string extension, string basicFileInfo, byte[] preview)
        {
            var streams = new Dictionary<string, byte[]>
            {
                { "BasicFileInfo", Encoding.Unicode.GetBytes(basicFileInfo) }
            };
            if (preview != null)
                streams.Add("RevitPreview4.0", preview);

            var path = CompoundFiles.TempPath(extension);
            CompoundFiles.Write(path, streams);
            return path;
        }

        [Theory]
        [InlineData("Worksharing: Not enabled\r\nRevit Build: Autodesk Revit 2019 (Build: 20180806_1515(x64))", "2019")]
        [InlineData("Revit Build: Autodesk Revit Architecture 2010 (Build: 20090917_1515)", "2010")]
        public void ReadsTheRevitVersion(string basicFileInfo, string expected)
        {
            var path = WriteRevitFile(".rvt", basicFileInfo, null);

            Assert.Equal(expected, RevitVersionReader.ReadVersion(path).Version);
            using (var stream = File.OpenRead(path))
                Assert.Equal(expected, RevitVersionReader.ReadVersion(stream).Version);
        }

        [Fact]
        public void ReadsThePngPreviewOfAFamilyFile()
        {
            // The preview stream holds a header before the PNG data.
            var preview = CompoundFiles.Concat(new byte[] { 0x10, 0, 0, 0, 0x89, 0x50, 0x4E, 0x47 }, Png(Color.Red));
            var path = WriteRevitFile(".rfa", "Revit Build: Autodesk Revit 2020", preview);

            Stream thumbStream;
            Assert.True(RevitThumbnailReader.TryReadToStream(path, out thumbStream));
            using (thumbStream)
            using (var bitmap = new Bitmap(thumbStream))
            {
                Assert.Equal(2, bitmap.Width);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
            }
        }

        [Fact]
        public void AMissingPreviewStreamThrowsWhileAPreviewWithoutPngReportsNone()
        {
            var withoutPreview = WriteRevitFile(".rvt", "Revit Build: Autodesk Revit 2020", null);
            Stream thumbStream;
            Assert.Throws<InvalidDataException>(() => RevitThumbnailReader.TryReadToStream(withoutPreview, out thumbStream));

            var withoutPng = WriteRevitFile(".rvt", "Revit Build: Autodesk Revit 2020", new byte[] { 1, 2, 3, 4, 5 });
            Assert.False(RevitThumbnailReader.TryReadToStream(withoutPng, out thumbStream));
            Assert.Null(thumbStream);
        }
    }
}
