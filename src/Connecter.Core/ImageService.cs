/*
 * Encodes WPF bitmaps to image bytes or streams and saves them to disk or through an IFileSystem,
 * with the format and JPEG quality chosen by enums. Every Save overload encodes fully into memory
 * through GetImageData and CreateEncoder, then writes the bytes in one call; the async variants
 * run the synchronous ones on the thread pool. GetImageStream and EncodeImage pick JPEG for
 * bitmaps without alpha and PNG otherwise. Pixel helpers flip row order and centre one bitmap
 * inside another.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using sybelio.IO;
using WMI = System.Windows.Media.Imaging;
using ds = sybelio;

namespace Connecter
{
    public static class ImageService
    {
        /// <summary>
        /// File.WriteAllBytes creates the file or overwrites an existing one.
        /// </summary>
        public static void Save(BitmapSource bitmap, string filePath,
                                BitmapSourceSaveFormat format,
                                BitmapSourceSaveQuality quality)
        {
            File.WriteAllBytes(filePath, GetImageData(bitmap, format, quality));
        }

        public static void Save(BitmapSource bitmap, IO.FilePath filePath,
                                BitmapSourceSaveFormat format,
                                BitmapSourceSaveQuality quality)
        {
            Save(bitmap, filePath.FullPath, format, quality);
        }

        /// <summary>
        /// The bitmap is read on a pool thread, so it must be frozen or otherwise usable off its
        /// creating thread.
        /// </summary>
        public static Task SaveAsync(BitmapSource bitmap, string filePath,
                                     BitmapSourceSaveFormat format,
                                     BitmapSourceSaveQuality quality)
        {
            return Task.Run(() => Save(bitmap, filePath, format, quality));
        }

        public static Task SaveAsync(BitmapSource bitmap, IO.FilePath filePath,
                                     BitmapSourceSaveFormat format,
                                     BitmapSourceSaveQuality quality)
        {
            return Task.Run(() => Save(bitmap, filePath, format, quality));
        }

        public static void Save(ds.IO.IFileSystem fileSystem, BitmapSource bitmap, string filePath,
                                BitmapSourceSaveFormat format,
                                BitmapSourceSaveQuality quality)
        {
            fileSystem.WriteDataToFile(filePath, GetImageData(bitmap, format, quality));
        }

        public static void Save(ds.IO.IFileSystem fileSystem, BitmapSource bitmap, IO.FilePath filePath,
                                BitmapSourceSaveFormat format,
                                BitmapSourceSaveQuality quality)
        {
            fileSystem.WriteDataToFile(filePath, GetImageData(bitmap, format, quality));
        }

        public static Task SaveAsync(ds.IO.IFileSystem fileSystem, BitmapSource bitmap, string filePath,
                                     BitmapSourceSaveFormat format,
                                     BitmapSourceSaveQuality quality)
        {
            return Task.Run(() => Save(fileSystem, bitmap, filePath, format, quality));
        }

        public static Task SaveAsync(ds.IO.IFileSystem fileSystem, BitmapSource bitmap, IO.FilePath filePath,
                                     BitmapSourceSaveFormat format,
                                     BitmapSourceSaveQuality quality)
        {
            return Task.Run(() => Save(fileSystem, bitmap, filePath, format, quality));
        }

        /// <summary>
        /// The caller owns the returned MemoryStream and must dispose it.
        /// </summary>
        public static Stream GetImageStream(BitmapSource bitmap)
        {
            var ms = new MemoryStream();

            WMI.BitmapEncoder encoder = null;
            // jpeg is smaller (up to 10x) than png so let's give preference to jpeg
            if (!bitmap.Format.HasAlpha())
            {
                // Quality is fixed at 100 here, unlike in EncodeImage, which takes it from the
                // quality setting.
                encoder = new JpegBitmapEncoder { QualityLevel = 100 };
            }
            else
            {
                encoder = new PngBitmapEncoder();
            }

            var frame = BitmapFrame.Create(bitmap);
            encoder.Frames.Add(frame);
            encoder.Save(ms);

            // Rewinds after writing so that readers start at the first encoded byte rather than at
            // the end.
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Uses the same alpha test as GetImageStream, but the JPEG quality follows the setting,
        /// and the chosen format is returned with the bytes so that callers can pick a matching
        /// extension.
        /// </summary>
        public static EncodedImageData EncodeImage(BitmapSource bitmap, BitmapSourceSaveQuality quality)
        {
            EncodedImageFormat format;

            var bitmapFrame = BitmapFrame.Create(bitmap);
            byte[] imageData = null;

            using (var ms = new MemoryStream())
            {
                WMI.BitmapEncoder encoder = null;

                if (bitmap.Format.HasAlpha())
                {
                    encoder = new PngBitmapEncoder();
                    format = EncodedImageFormat.Png;
                }
                else
                {
                    encoder = new JpegBitmapEncoder
                    {
                        QualityLevel = GetJpegQualityLevel(quality)
                    };
                    format = EncodedImageFormat.Jpg;
                }

                encoder.Frames.Add(bitmapFrame);

                encoder.Save(ms);
                // ToArray copies the whole written buffer regardless of Position, so no rewind is
                // needed before the stream is disposed.
                imageData = ms.ToArray();
            }

            return new EncodedImageData(imageData, format);
        }

        public static AspectRatio GetAspectRatio(BitmapSource bitmap)
        {
            return AspectRatio.FromImageWidthAndHeight(bitmap.PixelWidth, bitmap.PixelHeight);
        }

        /// <summary>
        /// The encoder is built first from the format and quality, then given one frame; e.g. Jpeg
        /// with Mid encodes at quality 40.
        /// </summary>
        public static byte[] GetImageData(BitmapSource bitmap, BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality)
        {
            byte[] imageData = null;

            var encoder = CreateEncoder(format, quality);
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                imageData = ms.ToArray();
            }

            return imageData;
        }

        /// <summary>
        /// Reverses row order: with height 3, row 0 goes to row 2 and row 2 to row 0, with pixel
        /// bytes within a row unchanged. Rows are taken as exactly width times whole bytes per
        /// pixel with no padding, and any bytes past height rows stay zero.
        /// </summary>
        public static byte[] FlipYAxis(byte[] pixelData, int width, int height, int bitsPerPixel)
        {
            var bytesPerPixel = bitsPerPixel / 8;
            var flippedData = new byte[pixelData.Length];

            for (int y = 0; y < height; y++)
            {
                var flippedY = height - y - 1;
                var readBase = y * width * bytesPerPixel;
                var writeBase = flippedY * width * bytesPerPixel;

                for (int x = 0; x < width; x++)
                {
                    for (int i = 0; i < bytesPerPixel; i++)
                    {
                        flippedData[writeBase++] = pixelData[readBase++];
                    }
                }
            }

            return flippedData;
        }

        /// <summary>
        /// Runs FlipYAxis on a pool thread, so the input array must stay unchanged until the task
        /// completes.
        /// </summary>
        public static Task<byte[]> FlipYAxisAsync(byte[] pixelData, int width, int height, int bitsPerPixel)
        {
            return Task.Run(() => FlipYAxis(pixelData, width, height, bitsPerPixel));
        }

        /// <summary>
        /// Writes the source into the middle of the destination; the source must fit inside it,
        /// because a larger source yields negative offsets.
        /// </summary>
        public static void ComponeseInCenter(BitmapSource source, WriteableBitmap destination)
        {
            // Offsets are halved with integer division; e.g. a 101-wide destination and a 60-wide
            // source give x 20, leaving the odd pixel on the right.
            var xOffset = destination.PixelWidth - source.PixelWidth;
            var yOffset = destination.PixelHeight - source.PixelHeight;

            destination.WritePixels(new System.Windows.Int32Rect(xOffset / 2, yOffset / 2, source.PixelWidth, source.PixelHeight),
                                    source.ReadPixelsToByteArray(),
                                    source.GetStride(),
                                    0);
        }

        /// <summary>
        /// None and any unlisted format fall back to PNG, matching GetAssociatedExtension; only
        /// JPEG uses the quality.
        /// </summary>
        private static WMI.BitmapEncoder CreateEncoder(BitmapSourceSaveFormat format, BitmapSourceSaveQuality quality)
        {
            switch (format)
            {
                case BitmapSourceSaveFormat.Bmp:
                    return new BmpBitmapEncoder();
                case BitmapSourceSaveFormat.Gif:
                    return new GifBitmapEncoder();
                case BitmapSourceSaveFormat.Jpeg:
                    return new JpegBitmapEncoder
                    {
                        QualityLevel = GetJpegQualityLevel(quality)
                    };
                case BitmapSourceSaveFormat.Png:
                    return new PngBitmapEncoder();
                case BitmapSourceSaveFormat.Tiff:
                    return new TiffBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }

        /// <summary>
        /// Maps the quality to JpegBitmapEncoder.QualityLevel on its 1 to 100 scale; unlisted
        /// values get 100.
        /// </summary>
        private static int GetJpegQualityLevel(BitmapSourceSaveQuality quality)
        {
            switch (quality)
            {
                case BitmapSourceSaveQuality.Low:
                    return 1;
                case BitmapSourceSaveQuality.Mid:
                    return 40;
                case BitmapSourceSaveQuality.High:
                    return 80;
                case BitmapSourceSaveQuality.VeryHigh:
                    return 100;
                default:
                    return 100;
            }
        }
    }
}
