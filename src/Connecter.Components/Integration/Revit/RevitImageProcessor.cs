using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// The fixed resize (and padding) every image the Revit add-in renders goes through before it
    /// is kept. Written from its callers, the family previews and family type thumbnails actions.
    /// </summary>
    internal static class RevitImageProcessor
    {
        /// <summary>
        /// Fits the image, big side size - 2 * padding, centred on a transparent size x size square.
        /// </summary>
        public static BitmapSource ModifyBitmap(BitmapSource bitmap, int size, int padding)
        {
            var resized = bitmap.Resize(Math.Max(1, size - 2 * padding));
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(resized, new Rect((size - resized.PixelWidth) / 2, (size - resized.PixelHeight) / 2, resized.PixelWidth, resized.PixelHeight));
            }
            var result = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            result.Render(visual);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Reads the source image, resizes it to big side size and writes it to the destination,
        /// encoded after the destination's extension (JPEG for .jpg/.jpeg, else PNG).
        /// </summary>
        public static void ModifyBitmap(IFileSystem fileSystem, FilePath sourceFilePath, FilePath destFilePath, int size)
        {
            BitmapSource bitmap;
            using (var stream = fileSystem.OpenFileStreamForReading(sourceFilePath))
            {
                bitmap = BitmapSourceFactory.FromStream(stream);
            }
            var extension = System.IO.Path.GetExtension(destFilePath.FullPath).ToLowerInvariant();
            var format = extension == ".jpg" || extension == ".jpeg" ? BitmapSourceSaveFormat.Jpeg : BitmapSourceSaveFormat.Png;
            bitmap.Resize(size).Save(fileSystem, destFilePath, format);
        }
    }
}
