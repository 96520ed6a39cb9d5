/*
 * Loads images from files, URIs and byte arrays into frozen WPF bitmaps. Targa data goes through
 * TargaImage into a GDI+ Bitmap and is re-encoded as JPEG before WPF sees it. Extension methods
 * move GDI+ bitmaps into WPF through an HBITMAP, read pixels into an [x, y] buffer, classify and
 * resize frames by aspect ratio, and encode frames as quality-100 JPEG. Screen capture renders a
 * visual through a VisualBrush into a frozen RenderTargetBitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sybelio.IO;
using sybelio.Media;
using sybelio.Native;
using Color = System.Windows.Media.Color;

namespace sybelio.Presentation.WPF.Media
{
    public static class BitmapUtil
    {
        #region Public Methods

        public static BitmapImage ReadImage(FileInfo finfo)
        {
            // The full path becomes an absolute file URI, so the URI overload does the loading.
            return ReadImage(new Uri(finfo.FullName));
        }

        public static BitmapImage ReadImage(Uri uri)
        {
            var img = new BitmapImage();
            img.BeginInit();
            // OnLoad decodes the whole image during EndInit, so the file is not held open
            // afterwards; Freeze lets the result be shared across threads.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = uri;
            img.EndInit();
            img.Freeze();
            return img;
        }

        public static BitmapImage ReadImage(byte[] bytes)
        {
            var img = new BitmapImage();

            // The memory stream is read-only and does not expose its buffer publicly.
            using (var sourceStream = new MemoryStream(bytes, 0, bytes.Length, false, false))
            {
                // Both streams are disposed right after EndInit. This works because OnLoad has
                // already decoded every pixel by then.
                using (
                    var wrappingStream =
                        new WrappingStream(sourceStream))
                {
                    img.BeginInit();
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = wrappingStream;
                    img.EndInit();
                    img.Freeze();
                }
            }

            return img;
        }

        public static BitmapImage ReadImageByExt(byte[] bytes, string ext)
        {
            // The comparison ignores case, so ".TGA" also matches. A null extension fails the test
            // and falls through to the general decoder.
            if (string.Equals(ext, ".tga", StringComparison.InvariantCultureIgnoreCase))
            {
                using (var sourceStream = new MemoryStream(bytes, 0, bytes.Length, false, false))
                {
                    Bitmap bmp = TargaImage.LoadTargaImage(sourceStream);

                    // The Targa bitmap is encoded to JPEG bytes and decoded again, so the returned
                    // image is a JPEG copy and carries no alpha channel.
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                    MemoryStream ms = new MemoryStream();

                    BitmapImage btn = new BitmapImage();

                    encoder.Frames.Add(BitmapFrame.Create(bmp.ToBitmapSource()));

                    encoder.Save(ms);

                    btn = ReadImage(ms.ToArray());

                    return btn;
                }
            }
            return ReadImage(bytes);
        }

        public static BitmapFrame ReadBitmapFrameByExt(Stream stream, string ext)
        {
            // The stream is read from its current position and is not rewound here.
            if (string.Equals(ext, ".tga", StringComparison.InvariantCultureIgnoreCase))
            {
                Bitmap bmpTga = TargaImage.LoadTargaImage(stream);
                BitmapFrame frame = BitmapFrame.Create(bmpTga.ToBitmapSource());
                Bitmap reloadedBmpTga = null;
                BitmapSource bmpTgaBS = null;
                // The frame is encoded as quality-100 JPEG, rewound and reloaded as a GDI+ Bitmap.
                // It then goes through ToBitmapSource a second time.
                using (var mStream = frame.ToMemoryStream())
                {
                    mStream.Position = 0;
                    reloadedBmpTga = (Bitmap)Bitmap.FromStream(mStream);
                    // A bitmap read from a stream keeps reading it, so it is converted while the
                    // stream is open.
                    bmpTgaBS = reloadedBmpTga.ToBitmapSource();
                }
                return BitmapFrame.Create(bmpTgaBS);
            }
            // For every other extension, the WPF decoder picks the format from the stream content.
            return BitmapFrame.Create(stream);
        }

        public static BitmapSource ToBitmapSource(this Bitmap source)
        {
            BitmapSource bitmapSource = null;

            // GetHbitmap creates a GDI handle that must be released with DeleteObject. The finally
            // block frees it even when conversion throws.
            IntPtr hBitmap = source.GetHbitmap();

            try
            {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Win32Exception)
            {
                // A Win32Exception is swallowed, and callers receive null instead.
                bitmapSource = null;
            }
            finally
            {
                NativeMethods.DeleteObject(hBitmap);
            }

            return bitmapSource;
        }

        public static Bgra32Pixel[,] GetPixels(this BitmapSource source)
        {
            int width = source.PixelWidth;
            int height = source.PixelHeight;

            // The returned buffer is indexed [x, y], column first.
            var pixelBuffer = new Bgra32Pixel[width, height];
            // The source is converted to Bgra32 so the stride is four bytes per pixel; CopyPixels
            // fills row by row, so the rows are copied into the [width, height] buffer afterwards.
            var converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            var rows = new Bgra32Pixel[height, width];
            // After conversion each row is width * 4 bytes; a 100-pixel-wide image gives a stride
            // of 400.
            converted.CopyPixels(rows, width * 4, 0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixelBuffer[x, y] = rows[y, x];
                }
            }

            return pixelBuffer;
        }

        public static ImageProportions GetProportions(this BitmapSource source)
        {
            // The ratio uses device-independent Width and Height, not pixel counts. For example,
            // 200 by 100 gives 2, so the result is Horizontal.
            var ratio = source.Width / source.Height;

            if (!DoubleUtil.IsOne(ratio))
            {
                return DoubleUtil.GreaterThan(ratio, 1)
                           ? ImageProportions.Horizontal
                           : ImageProportions.Vertical;
            }

            return ImageProportions.Square;
        }

        public static BitmapFrame Resize(this BitmapFrame bmpframe, int bigSideLenght)
        {
            // A 400 by 300 frame has a ratio of 1.333. With a big side of 200, that gives 200 by
            // 150. A 300 by 400 frame gives 150 by 200. Math.Round rounds halves to even.
            var ratio = bmpframe.Width / bmpframe.Height;
            int width, height;

            if (DoubleUtil.IsOne(ratio))
            {
                width = height = bigSideLenght;
            }
            else if (DoubleUtil.GreaterThan(ratio, 1))
            {
                width = bigSideLenght;
                height = Convert.ToInt32(Math.Round(bigSideLenght / ratio));
            }
            else
            {
                width = Convert.ToInt32(Math.Round(bigSideLenght * ratio));
                height = bigSideLenght;
            }

            return bmpframe.Resize(width, height);
        }

        public static BitmapFrame Resize(this BitmapFrame bmpframe, int width, int height)
        {
            return bmpframe.Resize(width, height, 0, 0);
        }

        public static BitmapFrame Resize(
            this BitmapFrame bmpframe,
            int width,
            int height,
            double offsetX,
            double offsetY)
        {
            // Width is in DIPs, which equals PixelWidth * 96 / DpiX, so the factor reduces to
            // target pixels divided by source pixels. For example, 800 pixels at 192 DPI is 400
            // DIPs; a target of 200 gives 200/400*96/192 = 0.25. The offsets are passed as the
            // centre of the scale.
            var bmp = new TransformedBitmap(
                bmpframe,
                new ScaleTransform(
                    width/bmpframe.Width*96d/bmpframe.DpiX,
                    height/bmpframe.Height*96d/bmpframe.DpiY,
                    offsetX,
                    offsetY));

            return BitmapFrame.Create(bmp);
        }

        public static byte[] ToByteArray(this BitmapFrame bmpframe)
        {
            byte[] result = null;

            // ToArray copies the bytes, so they remain valid after the stream is disposed.
            using (var stream = bmpframe.ToMemoryStream())
            {
                result = stream.ToArray();
            }

            return result;
        }

        public static MemoryStream ToMemoryStream(this BitmapFrame bmpframe)
        {
            var stream = new MemoryStream();
            // The caller owns the returned stream, and its position is left at the end after Save.
            // ReadBitmapFrameByExt rewinds it before reading.
            var encoderie = new JpegBitmapEncoder
                                {
                                    QualityLevel = 100,
                                    Frames =
                                           {
                                               bmpframe
                                           }
                                };
            encoderie.Save(stream);
            return stream;
        }       

        /// <summary>
        /// Captures the visual at the device-independent 96 DPI.
        /// </summary>
        public static BitmapSource CaptureScreen(this Visual target)
        {
            return CaptureScreen(target, 96.0, 96.0);
        }

        public static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY)
        {
            // Bounds are in the target's own coordinates. A visual that renders nothing yields
            // empty bounds, and the method returns null.
            var bounds = VisualTreeHelper.GetDescendantBounds(target);

            if (bounds.IsEmpty)
            {
                return null;
            }

            // Pixel size scales with DPI, so 200 DIPs at 144 DPI gives 300 pixels. The cast
            // truncates any fraction.
            var renderTarget = new RenderTargetBitmap(
                (int)(bounds.Width * dpiX / 96.0),
                (int)(bounds.Height * dpiY / 96.0),
                dpiX,
                dpiY,
                PixelFormats.Pbgra32);

            var visual = new DrawingVisual();

            using (var context = visual.RenderOpen())
            {
                // The VisualBrush fills a rectangle at the origin with the target's content, so
                // the capture starts at (0, 0) even when the bounds are offset.
                var visualBrush = new VisualBrush(target);
                context.DrawRectangle(visualBrush, null, new Rect(new System.Windows.Point(), bounds.Size));
            }

            renderTarget.Render(visual);
            // Freezing makes the rendered bitmap usable from other threads.
            renderTarget.Freeze();

            return renderTarget;
        }

        #endregion
    }
}
