/*
 * Loads images through FreeImage and turns the native FIBITMAP handles into GDI+ bitmaps, either
 * as size-limited thumbnails or as full images. The load methods hand each loaded handle to a
 * callback. Every method that converts a handle takes ownership of it and unloads it, so a caller
 * passes a handle on once and does not unload it afterwards. Standard bitmaps go through 24bpp
 * conversion. Other image types are tone mapped using the process-wide
 * ImageProcessingConfiguration.Instance, which may also apply gamma, contrast and brightness.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using FreeImageAPI;

namespace Connecter.Model.FreeImageThumbnailReader
{
    internal class FreeImageReaderHelper
    {
        /// <summary>
        /// Tone-mapping operator used when processing is disabled or when the configuration sets no
        /// operator.
        /// </summary>
        private const FREE_IMAGE_TMO DefaultTMO = FREE_IMAGE_TMO.FITMO_DRAGO03;

        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// Read on every access, so a replacement assigned to the static Instance takes effect on
        /// the next conversion.
        /// </summary>
        private ImageProcessingConfiguration ImageProcessingConfiguration => ImageProcessingConfiguration.Instance;

        public FreeImageReaderHelper(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        /// <summary>
        /// Builds a thumbnail whose larger side is at most options.PreviewThumbBigSide, with
        /// convert set to true, then frees the source in finally even if MakeThumbnail throws. The
        /// thumbnail handle goes to TryConvertTo24BPPGdiBitmap, which unloads it, so the caller
        /// owns only the returned Bitmap, or null when 24bpp conversion fails.
        /// </summary>
        public Bitmap CreateThumbForFIBitmap(FIBITMAP fiBitmap, ThumbnailGenerationOptions options)
        {
            FIBITMAP fiThumb;
            try
            {
                fiThumb = FreeImage.MakeThumbnail(fiBitmap, options.PreviewThumbBigSide, true);
            }
            finally
            {
                FreeImage.UnloadEx(ref fiBitmap);
            }
            return TryConvertTo24BPPGdiBitmap(fiThumb);
        }

        /// <summary>
        /// Works like CreateThumbForFIBitmap, but for non-standard image types: convert is false so
        /// the thumbnail keeps the source pixel type, and the tone mapping step afterwards produces
        /// the displayable image and unloads the thumbnail.
        /// </summary>
        public Bitmap CreateThumbForNonFIBitmap(FIBITMAP fiBitmap, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            FIBITMAP fiThumb;
            try
            {
                fiThumb = FreeImage.MakeThumbnail(fiBitmap, options.PreviewThumbBigSide, convert: false);
            }
            finally
            {
                FreeImage.UnloadEx(ref fiBitmap);
            }
            return TryToneMapBitmap(fiThumb, cancellation); //unloads
        }

        /// <summary>
        /// Consumes fiBitmap and returns a new tone-mapped handle. With processing enabled, a
        /// missing operator or parameter falls back to Drago03 and 0. For example, a configuration
        /// with only Gamma = 2.2 maps with Drago03(0, 0) and then adjusts gamma on the mapped
        /// result. Param1 and Param2 alone do not enable processing, so they are ignored unless
        /// another setting is present.
        /// </summary>
        public FIBITMAP ConvertToToneMappedFIBitmap(FIBITMAP fiBitmap)
        {
            FIBITMAP fiMapped;
            try
            {
                if (ImageProcessingConfiguration.IsProcessingEnabled)
                {
                    var tmo = ImageProcessingConfiguration.ToneMapping ?? DefaultTMO;
                    var p1 = ImageProcessingConfiguration.Param1 ?? 0;
                    var p2 = ImageProcessingConfiguration.Param2 ?? 0;

                    fiMapped = FreeImage.ToneMapping(fiBitmap, tmo, p1, p2);
                    // Adjustments run on the mapped image, not on the source, which the finally
                    // block unloads afterwards.
                    ProcessFIBitmap(fiMapped, ImageProcessingConfiguration);
                }
                else
                {
                    fiMapped = FreeImage.ToneMapping(fiBitmap, DefaultTMO, 0, 0);
                }
            }
            finally
            {
                FreeImage.UnloadEx(ref fiBitmap);
            }
            return fiMapped; //caller must unload
        }

        /// <summary>
        /// Consumes dib in both branches. A 24bpp image is copied to GDI+ directly. Anything else
        /// is first converted with ConvertTo24Bits, and the original is unloaded before the result
        /// is checked, so a failed conversion returns null with no handle left to free.
        /// </summary>
        public Bitmap TryConvertTo24BPPGdiBitmap(FIBITMAP dib)
        {
            Bitmap bitmap = null;
            var bpp = FreeImage.GetBPP(dib);
            if (bpp == 24)
            {
                bitmap = FreeImage.GetBitmap(dib);
                FreeImage.UnloadEx(ref dib);
            }
            else
            {
                var fiBitmap32 = FreeImage.ConvertTo24Bits(dib);
                FreeImage.UnloadEx(ref dib);

                if (fiBitmap32.IsNull)
                {
                    Log.Warn($"FreeImage could not convert the image to 24bpp");
                    return null;
                }
                bitmap = FreeImage.GetBitmap(fiBitmap32);
                FreeImage.UnloadEx(ref fiBitmap32);
            }
            return bitmap;
        }

        /// <summary>
        /// Consumes fiBitmap through ConvertToToneMappedFIBitmap. Cancellation is checked only
        /// after tone mapping and before the GDI+ copy, and the finally block still unloads the
        /// mapped handle when that check throws. A null mapping result gives null without a log
        /// entry here.
        /// </summary>
        public Bitmap TryToneMapBitmap(FIBITMAP fiBitmap, CancellationToken cancellation)
        {
            Bitmap bitmap = null;
            var fiMapped = ConvertToToneMappedFIBitmap(fiBitmap);

            if (!fiMapped.IsNull)
            {
                try
                {
                    cancellation.ThrowIfCancellationRequested();

                    bitmap = FreeImage.GetBitmap(fiMapped);
                }
                finally
                {
                    FreeImage.UnloadEx(ref fiMapped);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Applies the configured adjustments in place in the order gamma, contrast, brightness,
        /// skipping each one whose value is null; the handle stays owned by the caller.
        /// </summary>
        public void ProcessFIBitmap(FIBITMAP fiBitmap, ImageProcessingConfiguration configuration)
        {
            if (configuration.Gamma != null)
            {
                var success = FreeImage.AdjustGamma(fiBitmap, configuration.Gamma.Value);
            }

            if (configuration.Contrast != null)
            {
                var success = FreeImage.AdjustContrast(fiBitmap, configuration.Contrast.Value);
            }

            if (configuration.Brightness != null)
            {
                var success = FreeImage.AdjustBrightness(fiBitmap, configuration.Brightness.Value);
            }
        }

        /// <summary>
        /// On success, ownership of the loaded handle passes to onSuccess. On failure only a
        /// warning is logged and the callback is not called, so the caller keeps whatever default
        /// result it started with.
        /// </summary>
        public void LoadFIBitmapFromStream(Stream stream, Action<FIBITMAP> onSuccess)
        {
            var fiBitmap = FreeImage.LoadFromStream(stream);
            if (fiBitmap.IsNull)
            {
                Log.Warn($"FreeImage could not load from stream");
                return;
            }

            onSuccess(fiBitmap);
        }

        /// <summary>
        /// Unlike the stream overload, a file that CanReadFile rejects is skipped silently, with no
        /// warning and no callback.
        /// </summary>
        public void LoadFIBitmapFromFile(FilePath filePath, CancellationToken cancellation, Action<FIBITMAP> onSuccess)
        {
            if (mFileSystem.CanReadFile(filePath, cancellation))
            {
                //the FreeImage.BitmapFormats only lists the loadable formats. For example PSB is not loadable according to the API.
                //but in fact the library can load PSB.
                //so now use the method w/o specifying the format
                var fiBitmap = FreeImage.LoadEx(filePath.FullPath);

                if (fiBitmap.IsNull)
                {
                    Log.Warn("FreeImage could not load file - {0}", filePath);
                    return;
                }
                onSuccess(fiBitmap);
            }
        }
    }


    /// <summary>
    /// Immutable set of optional processing values: each With method returns a copy with one value
    /// replaced, and the private setters are only reachable from initializers inside the class.
    /// </summary>
    internal class ImageProcessingConfiguration
    {
        /// <summary>
        /// Not readonly: the active configuration is changed by assigning a new instance here,
        /// which the helper reads on each conversion.
        /// </summary>
        public static ImageProcessingConfiguration Instance = new ImageProcessingConfiguration();
        /// <summary>
        /// All values are null, so IsProcessingEnabled is false.
        /// </summary>
        public static readonly ImageProcessingConfiguration ProcessingDisabled = new ImageProcessingConfiguration();

        /// <summary>
        /// Never sets ToneMapping, so the result counts as enabled only when gamma, brightness or
        /// contrast is non-null.
        /// </summary>
        public static ImageProcessingConfiguration ProcessingEnabled(double? gamma, double? brightness, double? contrast, double? param1, double? param2)
        {
            return new ImageProcessingConfiguration { Gamma = gamma, Brightness = brightness, Contrast = contrast, Param1 = param1, Param2 = param2 };
        }

        public bool IsProcessingEnabled
        {
            get
            {
                // Param1 and Param2 do not count here; they only tune the operator when one of
                // these four values is set.
                return Gamma != null || Contrast != null || Brightness != null || ToneMapping != null;
            }
        }

        public double? Gamma { get; private set; }
        public double? Brightness { get; private set; }
        public double? Contrast { get; private set; }
        public double? Param1 { get; private set; }
        public double? Param2 { get; private set; }
        public FREE_IMAGE_TMO? ToneMapping { get; private set; }

        private ImageProcessingConfiguration() { }

        public ImageProcessingConfiguration WithGamma(double? gamma)
        {
            return new ImageProcessingConfiguration { Gamma = gamma, Brightness = Brightness, Contrast = Contrast, ToneMapping = ToneMapping, Param1 = Param1, Param2 = Param2 };
        }

        public ImageProcessingConfiguration WithContrast(double? contrast)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = Brightness, Contrast = contrast, ToneMapping = ToneMapping, Param1 = Param1, Param2 = Param2 };
        }

        public ImageProcessingConfiguration WithBrightness(double? brightness)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = brightness, Contrast = Contrast, ToneMapping = ToneMapping, Param1 = Param1, Param2 = Param2 };
        }

        /// <summary>
        /// Takes a non-nullable operator, so tone mapping can be set through this method but not
        /// cleared.
        /// </summary>
        public ImageProcessingConfiguration WithToneMapping(FREE_IMAGE_TMO toneMapping)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = Brightness, Contrast = Contrast, ToneMapping = toneMapping, Param1 = Param1, Param2 = Param2 };
        }

        public ImageProcessingConfiguration WithParam1(double? param1)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = Brightness, Contrast = Contrast, ToneMapping = ToneMapping, Param1 = param1, Param2 = Param2 };
        }

        public ImageProcessingConfiguration WithParam2(double? param2)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = Brightness, Contrast = Contrast, ToneMapping = ToneMapping, Param1 = Param1, Param2 = param2 };
        }
    }
}
