/*
 * Exposes FreeImage decoding as a shared, low-priority MEF preview reader for .tga files,
 * producing both thumbnails and full-size WPF images from files or streams. Each async entry point
 * queues a synchronous method through StartNew. That method loads a FIBITMAP through
 * FreeImageReaderHelper, picks 24bpp conversion for standard bitmaps or tone mapping for other
 * pixel types, and converts the GDI+ result to a frozen BitmapSource. Load failures and errors
 * other than cancellation are logged and yield null or ThumbnailData.NotReadable, while
 * OperationCanceledException is rethrown. A version-changed event from the message bus makes the
 * reader raise a previews-generation change for several extensions.
 */
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using FreeImageAPI;
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Connecter.Model.FreeImageThumbnailReader
{
    [Export(typeof(IPreviewReader))]
    [Export(typeof(IImageFilePreviewReader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FreeImageThumbnailReader : SmallMidLargeFilePreviewReaderBase
    {
		public override PreviewReaderPriority Priority
		{
			get { return PreviewReaderPriority.Low; }
		}

		/// <summary>
		/// File size thresholds handed to the base class, together with the same format list for
		/// both of its format parameters.
		/// </summary>
		private const long DefaultMidFileSizeThreashold = 1000000;
        private const long DefaultLargeFileSizeThreashold = 2000000;

        private readonly FreeImageReaderHelper mHelper;

        /// <summary>
        /// The static format array at the bottom of the class is initialized before any instance
        /// constructor runs, so it is already set when passed to the base constructor here.
        /// </summary>
        [ImportingConstructor]
        public FreeImageThumbnailReader(IFileSystem fileSystem, IComponentSettingsProvider settingsProvider)
            :base(fileSystem, mSupportedFormats_FI, mSupportedFormats_FI, DefaultMidFileSizeThreashold, DefaultLargeFileSizeThreashold)
        {
            mHelper = new FreeImageReaderHelper(fileSystem);

            MessageBus.RegisterEventHandler<FreeImageThumbnailReaderInitialized>(OnFreeImageThumbnailReaderInitializedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
        }

        protected override Task<ThumbnailData> GenerateThumbanilCoreAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
			// The token goes both to StartNew and into the work itself, where the file check, the
			// post-load check and tone mapping use it.
			return mThumbnailGenerationFactory.StartNew(() => GenerateThumbnailForFile(filePath, options, cancellation), cancellation);
        }

        protected override Task<ThumbnailData> GenerateThumbnailCoreAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
			return mThumbnailGenerationFactory.StartNew(() => GenerateThumbnailForStream(stream, options, cancellation), cancellation);
        }

        protected override Task<BitmapSource> GenerateFullSizeImageCoreAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
        {
			return mFullSizeGenerationFactory.StartNew(() => GenerateFullSizeImageForFile(filePath, options, cancellation),cancellation);
        }

        protected override Task<BitmapSource> GenerateFullSizeImageCoreAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
        {
			return mFullSizeGenerationFactory.StartNew(() => GenerateFullSizeImageFromStream(stream, options, cancellation), cancellation);
        }

        /// <summary>
        /// Returns null when the file is unreadable or cannot be decoded, because the callback that
        /// sets result is then never invoked; exceptions other than cancellation are logged and
        /// also give null.
        /// </summary>
        private BitmapSource GenerateFullSizeImageForFile(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
        {
            BitmapSource result = null;

            try
            {
                mHelper.LoadFIBitmapFromFile(filePath, cancellation, fiBitmap =>
				{
					result = GenerateFullSizeImageForBitmap(fiBitmap, options, cancellation);
				});
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"exception occurred while reading preview using FreeImage from - {filePath}");
            }
            return result;
        }

        /// <summary>
        /// Uses the same handling as the file version; the stream is read by FreeImage and is not
        /// disposed here.
        /// </summary>
        private BitmapSource GenerateFullSizeImageFromStream(Stream stream, ImageGenerationOptions options, CancellationToken cancellation)
        {
            BitmapSource result = null;

            try
            {
				mHelper.LoadFIBitmapFromStream(stream, fiBitmap =>
				{
					result = GenerateFullSizeImageForBitmap(fiBitmap, options, cancellation);
				});
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"exception occurred while reading preview using FreeImage from stream");
            }
            return result;
        }

        /// <summary>
        /// Owns fiBitmap, and both helper branches unload it. FIT_BITMAP is FreeImage's standard
        /// pixel type and gets 24bpp conversion; other types, such as float or HDR data, have no
        /// direct GDI+ form and are tone mapped. The GDI+ bitmap is disposed once copied, and the
        /// BitmapSource is frozen so it can be used from threads other than the worker that created
        /// it.
        /// </summary>
        private BitmapSource GenerateFullSizeImageForBitmap(FIBITMAP fiBitmap, ImageGenerationOptions options, CancellationToken cancellation)
        {
            BitmapSource result = null;

            Bitmap bitmap = null;
            var fiBitmapType = FreeImage.GetImageType(fiBitmap);

            if (fiBitmapType == FREE_IMAGE_TYPE.FIT_BITMAP)
            {
                bitmap = mHelper.TryConvertTo24BPPGdiBitmap(fiBitmap);
            }
            else
            {
                //this should be a HDR image type
                bitmap = mHelper.TryToneMapBitmap(fiBitmap, cancellation);
                if (bitmap == null)
                {
                    Log.Warn($"FreeImage could not tone map bitmap type: {fiBitmapType}");
                }
            }

            if (bitmap != null)
            {
                using (bitmap)
                {
                    result = bitmap.ToBitmapSource();
                    result.Freeze();
                }
            }

            return result;
        }

        /// <summary>
        /// Starts from NotReadable, which is returned unchanged when the file cannot be read or
        /// decoded, or when a non-cancellation exception is logged.
        /// </summary>
        private ThumbnailData GenerateThumbnailForFile(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            var thumbnailResult = ThumbnailData.NotReadable;
            try
            {
                mHelper.LoadFIBitmapFromFile(filePath, cancellation, fiBitmap =>
                {
                    // The callback owns the loaded handle, so it has to be freed here before
                    // throwing; otherwise a cancellation between loading and thumbnailing would
                    // leave the native image allocated.
                    if (cancellation.IsCancellationRequested)
                    {
                        FreeImage.UnloadEx(ref fiBitmap);
                        cancellation.ThrowIfCancellationRequested();
                    }

					thumbnailResult = GenerateThumbnailForBitmap(fiBitmap, options, cancellation);
				});
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"exception occurred while reading thumbnail using FreeImage from - {filePath}");
            }
            return thumbnailResult;
        }

        /// <summary>
        /// Stream counterpart of GenerateThumbnailForFile, with the same NotReadable default and
        /// cancellation handling.
        /// </summary>
        private ThumbnailData GenerateThumbnailForStream(Stream stream, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            var thumbnailResult = ThumbnailData.NotReadable;
            try
            {
				mHelper.LoadFIBitmapFromStream(stream, fiBitmap =>
				{
					if (cancellation.IsCancellationRequested)
					{
						FreeImage.UnloadEx(ref fiBitmap);
						cancellation.ThrowIfCancellationRequested();
					}

					thumbnailResult = GenerateThumbnailForBitmap(fiBitmap, options, cancellation);
				});
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"exception occurred while reading thumbnail using FreeImage from stream");
            }
            return thumbnailResult;
        }

        /// <summary>
        /// Reads the original dimensions first because the helper unloads the source once the
        /// thumbnail exists. For example, a 4000x3000 image with PreviewThumbBigSide 256 yields a
        /// 256x192 thumbnail while ThumbnailData still records 4000x3000.
        /// </summary>
        private ThumbnailData GenerateThumbnailForBitmap(FIBITMAP fiBitmap, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            var thumbnailResult = ThumbnailData.NotReadable;

            System.Windows.Size size;
            try
            {
                size = new System.Windows.Size(FreeImage.GetWidth(fiBitmap), FreeImage.GetHeight(fiBitmap));
            }
            catch (Exception)
            {
                // Unloads here because no helper has taken the handle yet, so this method still
                // owns it.
                FreeImage.UnloadEx(ref fiBitmap);
                throw;
            }

            Bitmap thumb = null;
            var fiBitmapType = FreeImage.GetImageType(fiBitmap);

            if (fiBitmapType == FREE_IMAGE_TYPE.FIT_BITMAP)
            {
                thumb = mHelper.CreateThumbForFIBitmap(fiBitmap, options);
            }
            else
            {
                //this should be a HDR image type
                thumb = mHelper.CreateThumbForNonFIBitmap(fiBitmap, options, cancellation);
                // A null thumb leaves the result NotReadable.
                if (thumb == null)
                {
                    Log.Warn($"FreeImage could not tone map image type: {fiBitmapType}");
                }
            }

            if (thumb != null)
            {
                BitmapSource thumbAsBmpSource = null;
                using (thumb)
                {
                    thumbAsBmpSource = thumb.ToBitmapSource();
                    thumbAsBmpSource.Freeze();
                }

                thumbnailResult = ThumbnailData.ForImage(thumbAsBmpSource, size);
            }

            return thumbnailResult;
        }

        /// <summary>
        /// Acts only when the event reports a changed version, raising a change for previews of
        /// these extensions, which cover more than the .tga list declared below.
        /// </summary>
        private void OnFreeImageThumbnailReaderInitializedDomainEventHandler(FreeImageThumbnailReaderInitialized evnt)
        {
            if (evnt.HasVersionChanged)
            {
                //Invalidate EXR, PSD, HDR and TIF thumbnails
                RaisePreviewsGenerationChanged(new[] { FileExtensions.EXR, FileExtensions.PSD, FileExtensions.HDR, FileExtensions.HDRI, FileExtensions.EXR, FileExtensions.TIF, FileExtensions.TIFF });
            }
        }

        /// <summary>
        /// Used for both format lists passed to the base constructor.
        /// </summary>
        private static readonly string[] mSupportedFormats_FI = { ".tga"};
    }
}
