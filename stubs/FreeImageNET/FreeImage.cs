// Stand-in for the FreeImage .NET wrapper's static FreeImage class: the members the callers in 009
// use (load, size and type queries, thumbnail, 24 bpp conversion, tone mapping, gamma/contrast/
// brightness, conversion to a System.Drawing.Bitmap, unload). The decoding and pixel work are
// handed on to Magick.NET (Q8: 8 bits a channel, so values of high-range images above white are
// clipped on load and the tone mapping operators below work as global curves on that range).
using System;
using System.Drawing;
using System.IO;
using ImageMagick;

namespace FreeImageAPI
{
    public static class FreeImage
    {
        /// <summary>
        /// Loads a bitmap, finding its format from the content; Zero when it can't be decoded.
        /// </summary>
        public static FIBITMAP LoadEx(string filename)
        {
            try
            {
                var image = new MagickImage(filename);
                return new FIBITMAP(image, TypeOf(image));
            }
            catch (MagickException)
            {
                return FIBITMAP.Zero;
            }
        }

        /// <summary>
        /// Loads a bitmap from the stream's current position; Zero when it can't be decoded.
        /// </summary>
        public static FIBITMAP LoadFromStream(Stream stream)
        {
            try
            {
                var image = Read(stream);
                return new FIBITMAP(image, TypeOf(image));
            }
            catch (MagickException)
            {
                return FIBITMAP.Zero;
            }
        }

        /// <summary>
        /// Frees the bitmap and sets the handle to Zero; a Zero handle is left as it is.
        /// </summary>
        public static void UnloadEx(ref FIBITMAP dib)
        {
            if (!dib.IsNull)
            {
                dib.Image.Dispose();
                dib = FIBITMAP.Zero;
            }
        }

        public static FREE_IMAGE_TYPE GetImageType(FIBITMAP dib)
        {
            return dib.IsNull ? FREE_IMAGE_TYPE.FIT_UNKNOWN : dib.Type;
        }

        public static uint GetWidth(FIBITMAP dib)
        {
            return dib.IsNull ? 0 : dib.Image.Width;
        }

        public static uint GetHeight(FIBITMAP dib)
        {
            return dib.IsNull ? 0 : dib.Image.Height;
        }

        /// <summary>
        /// Bits per pixel: 8 a channel for standard bitmaps (24 for RGB, 32 for RGBA), 16 a
        /// channel for the 16-bit types, 32 a channel for the float types.
        /// </summary>
        public static uint GetBPP(FIBITMAP dib)
        {
            if (dib.IsNull)
                return 0;

            switch (dib.Type)
            {
                case FREE_IMAGE_TYPE.FIT_UINT16: return 16;
                case FREE_IMAGE_TYPE.FIT_RGB16: return 48;
                case FREE_IMAGE_TYPE.FIT_RGBA16: return 64;
                case FREE_IMAGE_TYPE.FIT_RGBF: return 96;
                case FREE_IMAGE_TYPE.FIT_RGBAF: return 128;
                default: return 8 * ColorChannels(dib.Image);
            }
        }

        /// <summary>
        /// A new bitmap scaled down so that its longer side is maxPixelSize (a smaller image keeps
        /// its size). With convert, a high-range bitmap comes back as a standard one.
        /// </summary>
        public static FIBITMAP MakeThumbnail(FIBITMAP dib, int maxPixelSize, bool convert)
        {
            if (dib.IsNull || maxPixelSize <= 0)
                return FIBITMAP.Zero;

            var thumb = (MagickImage)dib.Image.Clone();
            if (thumb.Width > maxPixelSize || thumb.Height > maxPixelSize)
            {
                // Fits the image into the square, keeping its aspect ratio.
                thumb.Resize((uint)maxPixelSize, (uint)maxPixelSize);
            }

            var type = dib.Type;
            if (convert && type != FREE_IMAGE_TYPE.FIT_BITMAP)
            {
                thumb.Depth = 8;
                type = FREE_IMAGE_TYPE.FIT_BITMAP;
            }
            return new FIBITMAP(thumb, type);
        }

        /// <summary>
        /// A new 24 bpp (RGB, 8 bits a channel) bitmap; transparency is flattened onto white.
        /// </summary>
        public static FIBITMAP ConvertTo24Bits(FIBITMAP dib)
        {
            if (dib.IsNull)
                return FIBITMAP.Zero;

            return new FIBITMAP(To24Bits(dib.Image), FREE_IMAGE_TYPE.FIT_BITMAP);
        }

        /// <summary>
        /// A new 24 bpp bitmap with the range of dib mapped by the operator. Drago03: first =
        /// gamma (default 2.2), second = exposure (default 0). Reinhard05: first = intensity
        /// (-8..8, default 0), second = contrast (0.3..1, default 0.6). Fattal02: first =
        /// saturation (default 0.5), second = attenuation (default 0.85).
        /// </summary>
        public static FIBITMAP ToneMapping(FIBITMAP dib, FREE_IMAGE_TMO tmo, double first_param, double second_param)
        {
            if (dib.IsNull)
                return FIBITMAP.Zero;

            Func<double, double> curve;
            double gamma = 1;
            switch (tmo)
            {
                case FREE_IMAGE_TMO.FITMO_DRAGO03:
                {
                    // Logarithmic compression; exposure scales the input in stops.
                    var exposure = Math.Pow(2, second_param);
                    const double k = 20;
                    curve = v => Math.Log(1 + k * exposure * v) / Math.Log(1 + k * exposure);
                    gamma = first_param > 0 ? first_param : 2.2;
                    break;
                }
                case FREE_IMAGE_TMO.FITMO_REINHARD05:
                {
                    // v / (v + f), scaled so white stays white; intensity lowers f, contrast is
                    // applied as an exponent.
                    var f = Math.Exp(-first_param);
                    var contrast = second_param > 0 ? second_param : 0.6;
                    curve = v => Math.Pow(v * (1 + f) / (v + f), contrast);
                    break;
                }
                case FREE_IMAGE_TMO.FITMO_FATTAL02:
                {
                    // Range compression by the attenuation exponent, then the colour saturation
                    // is scaled.
                    var attenuation = second_param > 0 ? second_param : 0.85;
                    curve = v => Math.Pow(v, attenuation);
                    var saturation = first_param > 0 ? first_param : 0.5;
                    var mapped = To24Bits(dib.Image);
                    ApplyCurve(mapped, curve);
                    mapped.Modulate(new Percentage(100), new Percentage(100 * saturation / 0.5));
                    return new FIBITMAP(mapped, FREE_IMAGE_TYPE.FIT_BITMAP);
                }
                default:
                    return FIBITMAP.Zero;
            }

            var result = To24Bits(dib.Image);
            ApplyCurve(result, curve);
            if (gamma != 1)
                result.GammaCorrect(gamma);
            return new FIBITMAP(result, FREE_IMAGE_TYPE.FIT_BITMAP);
        }

        /// <summary>
        /// Gamma correction in place: above 1 lightens, below 1 darkens; false for gamma &lt;= 0.
        /// </summary>
        public static bool AdjustGamma(FIBITMAP dib, double gamma)
        {
            if (dib.IsNull || gamma <= 0)
                return false;

            dib.Image.GammaCorrect(gamma);
            return true;
        }

        /// <summary>
        /// Contrast change in place by a percentage from -100 to 100.
        /// </summary>
        public static bool AdjustContrast(FIBITMAP dib, double percentage)
        {
            if (dib.IsNull || percentage < -100 || percentage > 100)
                return false;

            dib.Image.BrightnessContrast(new Percentage(0), new Percentage(percentage));
            return true;
        }

        /// <summary>
        /// Brightness change in place by a percentage from -100 to 100.
        /// </summary>
        public static bool AdjustBrightness(FIBITMAP dib, double percentage)
        {
            if (dib.IsNull || percentage < -100 || percentage > 100)
                return false;

            dib.Image.BrightnessContrast(new Percentage(percentage), new Percentage(0));
            return true;
        }

        /// <summary>
        /// A System.Drawing copy of the bitmap (24 bpp RGB, or 32 bpp ARGB when it has
        /// transparency); the FIBITMAP stays loaded.
        /// </summary>
        public static Bitmap GetBitmap(FIBITMAP dib)
        {
            if (dib.IsNull)
                return null;

            var format = dib.Image.HasAlpha ? MagickFormat.Png32 : MagickFormat.Bmp3;
            using (var stream = new MemoryStream(dib.Image.ToByteArray(format)))
            using (var decoded = new Bitmap(stream))
            {
                // The decoded bitmap keeps reading its stream, so a detached copy is returned.
                return decoded.Clone(new Rectangle(0, 0, decoded.Width, decoded.Height), decoded.PixelFormat);
            }
        }

        #region Helpers

        /// <summary>
        /// Decodes the image from the stream's current position. Targa files have no signature to
        /// be found by, so content that no format claims is read once more as Targa.
        /// </summary>
        internal static MagickImage Read(Stream stream)
        {
            if (!stream.CanSeek)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                stream = copy;
            }

            var start = stream.Position;
            try
            {
                return new MagickImage(stream);
            }
            catch (MagickMissingDelegateErrorException)
            {
                stream.Position = start;
                return new MagickImage(stream, MagickFormat.Tga);
            }
        }

        /// <summary>
        /// High-range formats load as float types, images of more than 8 bits a channel as 16-bit
        /// types, the rest as standard bitmaps.
        /// </summary>
        internal static FREE_IMAGE_TYPE TypeOf(MagickImage image)
        {
            var channels = ColorChannels(image);
            switch (image.Format)
            {
                case MagickFormat.Hdr:
                case MagickFormat.Exr:
                case MagickFormat.Pfm:
                    return image.HasAlpha ? FREE_IMAGE_TYPE.FIT_RGBAF : FREE_IMAGE_TYPE.FIT_RGBF;
            }

            if (image.Depth > 8)
            {
                if (channels == 1)
                    return FREE_IMAGE_TYPE.FIT_UINT16;
                return image.HasAlpha ? FREE_IMAGE_TYPE.FIT_RGBA16 : FREE_IMAGE_TYPE.FIT_RGB16;
            }

            return FREE_IMAGE_TYPE.FIT_BITMAP;
        }

        private static uint ColorChannels(MagickImage image)
        {
            var gray = image.ColorType == ColorType.Grayscale || image.ColorType == ColorType.Bilevel;
            return (gray ? 1u : 3u) + (image.HasAlpha ? 1u : 0u);
        }

        private static MagickImage To24Bits(MagickImage source)
        {
            var result = (MagickImage)source.Clone();
            if (result.HasAlpha)
            {
                result.BackgroundColor = MagickColors.White;
                result.Alpha(AlphaAction.Remove);
            }
            result.ColorType = ColorType.TrueColor;
            result.Depth = 8;
            return result;
        }

        /// <summary>
        /// Maps every colour value (0..1) of a 24 bpp image through the curve.
        /// </summary>
        private static void ApplyCurve(MagickImage image, Func<double, double> curve)
        {
            var table = new byte[256];
            for (var i = 0; i < table.Length; i++)
            {
                var mapped = curve(i / 255.0);
                table[i] = (byte)Math.Round(255 * Math.Max(0, Math.Min(1, mapped)));
            }

            using (var pixels = image.GetPixelsUnsafe())
            {
                var values = pixels.ToArray();
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = table[values[i]];
                }
                pixels.SetPixels(values);
            }
        }

        #endregion
    }
}
