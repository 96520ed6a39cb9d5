using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.PreviewsGeneration;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Image size and header info read by the image files manager from a file the test writes.
    /// (Thumbnails through IPreviewsProvider/IPreviewsGenerator are not tested: ThumbnailData holds
    /// a WPF BitmapSource, which does not load under Mono.)
    /// </summary>
    public class ImageFilesManagerTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ImageFiles_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private ImageFilesManager CreateManager()
        {
            var content = new Mock<IFileContentService>();
            content.Setup(c => c.IsContentAvailableOnDiskAsync(It.IsAny<FilePath>(), It.IsAny<CancellationToken>())).ReturnsAsync(true);
            content.Setup(c => c.OpenFileStreamForReadingAsync(It.IsAny<FilePath>(), It.IsAny<CancellationToken>()))
                .Returns<FilePath, CancellationToken>((p, ct) => Task.FromResult<Stream>(File.OpenRead(p.FullPath)));
            return new ImageFilesManager(new FileSystem(), content.Object, null, null);
        }

        [Fact]
        public void PngSizeAndInfo_AreReadFromTheFile()
        {
            Directory.CreateDirectory(mDirectory);
            var path = Path.Combine(mDirectory, "small.png");
            using (var bitmap = new Bitmap(5, 3, PixelFormat.Format32bppArgb))
                bitmap.Save(path, ImageFormat.Png);
            var manager = CreateManager();

            var size = manager.GetImageSizeAsync(FilePath.Create(path), CancellationToken.None).GetAwaiter().GetResult();
            var info = manager.GetImageInfoAsync(FilePath.Create(path), CancellationToken.None).GetAwaiter().GetResult();

            Assert.True(size.IsSuccessful);
            Assert.Equal(new Size(5, 3), size.Value);
            Assert.True(info.IsSuccessful);
            Assert.Equal(5, info.ImageInfo.Width);
            Assert.Equal(3, info.ImageInfo.Height);
            Assert.Equal(32, info.ImageInfo.BitsPerPixel);
            Assert.Empty(info.ImageInfo.Keywords);
        }
    }
}
