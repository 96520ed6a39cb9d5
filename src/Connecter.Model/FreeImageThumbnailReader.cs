/*
 * Reads TGA, PSD, HDR, EXR and TIFF files through FreeImage to produce frozen WPF thumbnails and
 * full-size images. Each request runs on a task factory from the base class and loads the file
 * into a native FIBITMAP. For the standard bitmap type that is converted straight to a 24-bit GDI
 * bitmap; other image types are tone mapped first. Ownership of each native bitmap moves down the
 * call chain, and the method that last holds it unloads it, on success and on exceptions alike.
 * Cancellation is rethrown; other errors are logged and yield NotReadable or a null image. For EXR
 * files the shared static configuration adds gamma, contrast and brightness adjustments after tone
 * mapping.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using FreeImageAPI;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Size = System.Windows.Size;

namespace Connecter.Model
{
    [Export(typeof (IImageReader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FreeImageThumbnailReader : SmallMidLargeFileImageReaderBase
    {
        /// <summary>
        /// The same list is passed to the base class for both of its extension sets.
        /// </summary>
        private static readonly string[] mSupportedFormats_FI = new[]
                                                                    {
                                                                        ".tga", ".psd", ".hdr", ".hdri", ".exr", ".tif", ".tiff"
                                                                    };

        /// <summary>
        /// Static and writable so the configuration tool can replace it; every instance reads it
        /// during tone mapping, and the default leaves images unadjusted.
        /// </summary>
        public static ImageProcessingConfiguration ImageProcessingConfiguration = ImageProcessingConfiguration.ProcessingDisabled;

        public override ImageReaderPriority Priority
        {
            get { return ImageReaderPriority.Normal; }
        }

        [ImportingConstructor]
        public FreeImageThumbnailReader(IFileSystem fileSystem)
            : base(fileSystem, mSupportedFormats_FI, mSupportedFormats_FI)
        {
            
        }

        protected override Task<ThumbnailData> GenerateThumbanilCoreAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            // Passing the token to StartNew lets a request that is cancelled before it starts skip
            // the work entirely.
            return mThumbnailGenerationFactory.StartNew(() => GenerateThumbnailForFile(filePath, options, cancellation), cancellation);
        }

        protected override Task<BitmapSource> GenerateFullSizeImageCoreAsync(FilePath filePath, CancellationToken cancellation)
        {
            return mFullSizeGenerationFactory.StartNew(() => GenerateFullSizeImageForFile(filePath, cancellation), cancellation);
        }

        private BitmapSource GenerateFullSizeImageForFile(FilePath filePath, CancellationToken cancellation)
        {
            BitmapSource fullSizeImage = null;

            try
            {
                // fullSizeImage is set only when the file is readable and loads, so it stays null
                // otherwise.
                LoadFIBitmapFromFile(filePath, cancellation,
                                   (fiBitmap) =>
                                   {
                                       fullSizeImage = GenerateFullSizeImageForBitmap(filePath, fiBitmap, cancellation);
                                   });
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through so that callers see a cancelled task rather than a
                // null image.
                throw;
            }
            catch (Exception e)
            {
                Log.Warn(e, String.Format("exception occurred while reading preview using FreeImage from - {0}", filePath));
            }

            return fullSizeImage;
        }

        private BitmapSource GenerateFullSizeImageForBitmap(FilePath filePath, FIBITMAP fiBitmap, CancellationToken cancellation)
        {
            BitmapSource fullSizeImage = null;
            Bitmap bitmap = null;
            // FIT_BITMAP is FreeImage's standard integer-pixel type; floating-point types such as
            // those loaded from HDR or EXR files need tone mapping before they can become a GDI
            // bitmap.
            var fiBitmapType = FreeImage.GetImageType(fiBitmap);

            if (fiBitmapType == FREE_IMAGE_TYPE.FIT_BITMAP)
            {
                // Both branches hand fiBitmap over, and each callee unloads it, so it must not be
                // used after this point.
                bitmap = TryConvertTo24BPPGdiBitmap(fiBitmap);
            }
            else
            {
                bitmap = TryToneMapBitmap(filePath, fiBitmap, cancellation);

                if (bitmap == null)
                {
                    Log.Warn(String.Format("FreeImage could not tone map file - {0}, type: {1}", filePath, fiBitmapType));
                }
            }

            if (bitmap != null)
            {
                // The GDI bitmap is only needed for the conversion and is disposed right after it.
                using (bitmap)
                {
                    fullSizeImage = bitmap.ToBitmapSource();
                    // Freezing makes the BitmapSource read-only, so it can be used on the UI
                    // thread even though it was built on a worker task.
                    fullSizeImage.Freeze();
                }
            }

            return fullSizeImage;
        }

        private ThumbnailData GenerateThumbnailForFile(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            ThumbnailData thumbnailData = ThumbnailData.NotReadable;

            try
            {
                LoadFIBitmapFromFile(filePath, cancellation,
                                     (fiBitmap) =>
                                             {
                                                 // Checked after the load; the bitmap is unloaded
                                                 // first because GenerateThumbnailForBitmap, which
                                                 // would otherwise free it, is never reached when
                                                 // this throws.
                                                 if (cancellation.IsCancellationRequested)
                                                 {
                                                     FreeImage.UnloadEx(ref fiBitmap);
                                                     cancellation.ThrowIfCancellationRequested();
                                                 }

                                                 thumbnailData = GenerateThumbnailForBitmap(filePath, fiBitmap, options);
                                             });
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Warn(e, String.Format("exception occurred while reading thumbnail using FreeImage from - {0}", filePath));
            }

            return thumbnailData;
        }

        private ThumbnailData GenerateThumbnailForBitmap(FilePath filePath, FIBITMAP fiBitmap, ThumbnailGenerationOptions options)
        {
            ThumbnailData thumbnailData = ThumbnailData.NotReadable;
            Size srcSize;
            FIBITMAP thumbnailBitmap;

            try
            {
                // The source dimensions are captured before the source is freed, so ThumbnailData
                // records the original size, e.g. 4096x2048 even for a 256-pixel thumbnail.
                srcSize = new Size(FreeImage.GetWidth(fiBitmap), FreeImage.GetHeight(fiBitmap));                
                thumbnailBitmap = FreeImage.MakeThumbnail(fiBitmap, options.PreviewThumbBigSide, convert: true);
            }
            finally
            {
                // The source is freed whatever happens; if MakeThumbnail throws, the exception
                // reaches the catch in GenerateThumbnailForFile.
                FreeImage.UnloadEx(ref fiBitmap);
            }

            // This call takes ownership of thumbnailBitmap and unloads it.
            var bmp = TryConvertTo24BPPGdiBitmap(thumbnailBitmap);

            if (bmp != null)
            {
                BitmapSource bitmapSource = null;
                
                using (bmp)
                {
                    bitmapSource = bmp.ToBitmapSource();
                    bitmapSource.Freeze();
                }

                thumbnailData = ThumbnailData.ForImage(bitmapSource, srcSize);
            }

            return thumbnailData;
        }

        private void LoadFIBitmapFromFile(FilePath filePath, CancellationToken cancellation, Action<FIBITMAP> onSuccess)
        {
            // When the file cannot be read, onSuccess never runs and the caller returns its
            // default value.
            if (mFileSystem.CanReadFile(filePath, cancellation))
            {
                var fiBitmap = FreeImage.LoadEx(filePath.FullPath);

                if (fiBitmap.IsNull)
                {
                    // A null handle means FreeImage rejected the file, and there is nothing to
                    // unload.
                    Log.Warn("FreeImage could not load file - {0}", filePath);

                    return;
                }

                // From here onSuccess owns fiBitmap and is responsible for unloading it.
                onSuccess(fiBitmap);
            }
        }

        private FIBITMAP ConvertToToneMappedFIBitmap(FilePath filePath, FIBITMAP fiBitmap)
        {
            var toneMappedBitmap = FIBITMAP.Zero;

            try
            {
                // Tone mapping produces a new bitmap; the source is freed in the finally block
                // whether or not this call succeeds.
                toneMappedBitmap = FreeImage.ToneMapping(fiBitmap, FREE_IMAGE_TMO.FITMO_REINHARD05, 0, 0);

                // Adjustments change the tone-mapped copy in place, and only for files that pass
                // IsEXR while at least one setting is present.
                if (ImageProcessingConfiguration.IsProcessingEnabled && filePath.FileExtension.IsEXR())
                {
                    ProcessFIBitmap(toneMappedBitmap, ImageProcessingConfiguration);
                }
            }
            finally
            {
                FreeImage.UnloadEx(ref fiBitmap);
            }

            return toneMappedBitmap;
        }

        private Bitmap TryConvertTo24BPPGdiBitmap(FIBITMAP dib)
        {
            Bitmap result = null;

            uint bpp = FreeImage.GetBPP(dib);

            // A 24 bpp image is copied into a GDI bitmap directly; any other depth, e.g. 32 or 8
            // bpp, is converted to 24 bits first.
            if (bpp == 24)
            {
                result = FreeImage.GetBitmap(dib);
                FreeImage.UnloadEx(ref dib);
            }
            else
            {
                var convertedBitmap = FreeImage.ConvertTo24Bits(dib);
                // The input is unloaded in both branches, so callers must not touch dib after this
                // method.
                FreeImage.UnloadEx(ref dib);

                if (convertedBitmap.IsNull)
                {
                    Log.Warn("FreeImage could not convert the image to 24bpp");

                    return null;
                }

                result = FreeImage.GetBitmap(convertedBitmap);
                FreeImage.UnloadEx(ref convertedBitmap);
            }

            return result;
        }

        private Bitmap TryToneMapBitmap(FilePath filePath, FIBITMAP fiBitmap, CancellationToken cancellation)
        {
            Bitmap toneMappedBitmap = null;
            var toneMappedFIBitmap = ConvertToToneMappedFIBitmap(filePath, fiBitmap);

            if (!toneMappedFIBitmap.IsNull)
            {
                try
                {
                    // Cancellation is checked before the GDI copy, and the finally block still
                    // frees the tone-mapped bitmap when it throws.
                    cancellation.ThrowIfCancellationRequested();
                    toneMappedBitmap = FreeImage.GetBitmap(toneMappedFIBitmap);
                }
                finally
                {
                    FreeImage.UnloadEx(ref toneMappedFIBitmap);
                }
            }

            return toneMappedBitmap;
        }

        private void ProcessFIBitmap(FIBITMAP fiBitmap, ImageProcessingConfiguration configuration)
        {
            // The order is gamma, then contrast, then brightness; each step edits the bitmap in
            // place, and a step whose value is null is skipped.
            if (configuration.Gamma != null)
            {
                FreeImage.AdjustGamma(fiBitmap, configuration.Gamma.Value);
            }

            if (configuration.Contrast != null)
            {
                FreeImage.AdjustContrast(fiBitmap, configuration.Contrast.Value);
            }

            if (configuration.Brightness != null)
            {
                FreeImage.AdjustBrightness(fiBitmap, configuration.Brightness.Value);
            }
        }
    }
}
