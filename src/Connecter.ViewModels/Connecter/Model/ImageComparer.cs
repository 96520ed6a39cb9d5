/*
 * Lets the user pick one image through a file dialog, loads it into a full-size bitmap through the
 * preview generator, and compares two bitmaps through the image comparer. GetBitmapSource runs
 * GetImagePath, which shows a single-file dialog filtered to the supported extensions, and then
 * LoadImageAsync. Loading reports its outcome as an ImageComparerLoadingBitmapSourceResult
 * carrying a status. An empty path or a failed preview does not throw.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{    
    public class ImageComparerManager
    {
        readonly Connecter.Services.IFileBrowserDialog mFileBrowserDialog;
        readonly IPreviewsGenerator mPreviewGenerator;
        readonly IImageComparer mImageComparer;

        /// <summary>
        /// Lookups ignore case because of OrdinalIgnoreCase. The set is read only in the
        /// constructor, to build mSupportedImageExtensions.
        /// </summary>
        readonly System.Collections.Generic.HashSet<string> mSupportedImageFormats = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff", ".tif", ".psd" };
        readonly System.Collections.Immutable.ImmutableArray<Connecter.IO.FileExtension> mSupportedImageExtensions;

        public System.Collections.Generic.IReadOnlyList<Connecter.IO.FileExtension> SupportedImageFormats => mSupportedImageExtensions;

        public ImageComparerManager(Connecter.Services.IFileBrowserDialog fileBrowserDialog, IPreviewsGenerator previewsGenerator, IImageComparer imageComparer)
        {
            mFileBrowserDialog = fileBrowserDialog;
            mPreviewGenerator = previewsGenerator;
            mImageComparer = imageComparer;
            // Built once per instance. The same array is exposed as SupportedImageFormats and used
            // as the dialog filter.
            mSupportedImageExtensions = System.Collections.Immutable.ImmutableArray.ToImmutableArray(mSupportedImageFormats.Select(e => Connecter.IO.FileExtension.Create(e)));
        }

        public ImageComparerLoadingBitmapSourceResult GetBitmapSource()
        {
            var imagePath = GetImagePath();
            var loadingBitmapResultTask = LoadImageAsync(imagePath);

            // Waits synchronously on the load, so the caller gets a finished result object rather
            // than a task.
            return loadingBitmapResultTask.Result;
        }

        private Connecter.IO.FilePath GetImagePath()
        {
            var dialogOptions = new Connecter.Services.FileBrowserDialogOptions("select image")
            {
                CanSelectMultipleFiles = false,
                Filter = new Connecter.Services.DialogFilesFilter("Image files", SupportedImageFormats)
            };

            var dialogResult = mFileBrowserDialog.ShowDialog(dialogOptions);
            // The returned path goes straight to LoadImageAsync, which turns an empty path into
            // FilePathIsEmpty.
            return dialogResult.FilePath;
        }

        public async Task<ImageComparerLoadingBitmapSourceResult> LoadImageAsync(Connecter.IO.FilePath filePath)
        {
            // An empty path returns at once, so the preview generator is never called.
            if (filePath.IsNullOrEmpty())
            {
                return ImageComparerLoadingBitmapSourceResult.Failed(ImageComparerLoadingBitmapSourceStatus.FilePathIsEmpty, filePath);
            }

            // Support is decided by the generator, not by mSupportedImageFormats. An extension the
            // generator rejects falls through to NotLoaded.
            if (mPreviewGenerator.IsImageFormatSupported(filePath.FileExtension))
            {
                var previewJob = mPreviewGenerator.GenerateFullSizePreviewForAsync(filePath);
                // The logging handler is attached before the job is awaited.
                previewJob.ContinueOnDefaultContext().OnError((ex) => 
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while loading image {0}", filePath);
                });
                var previewResult = await previewJob.ConfigureAwait(false);

                // An unsuccessful preview also falls through to NotLoaded. Callers can therefore
                // tell only an empty path apart from every other failure.
                if (previewResult.IsSuccessful)
                {
                    return ImageComparerLoadingBitmapSourceResult.Successful(filePath, previewResult.Bitmap);
                }
            }

            return ImageComparerLoadingBitmapSourceResult.Failed(ImageComparerLoadingBitmapSourceStatus.NotLoaded, filePath);
        }

        public async Task<ComparisonResult> CompareImagesAsync(BitmapSource firstBitmapSource, BitmapSource secondBitmapSource, ComparisonOptions comparisonOptions)
        {
            ComparisonResult comparisonResult = null;
            
            // Task.Run starts the comparison on a thread-pool thread. The result is captured in
            // the local variable and returned once that task completes.
            await Task.Run(async () =>
            {
                var comparisonResultTask = mImageComparer.GetFullComparisonAsync(firstBitmapSource, secondBitmapSource, comparisonOptions);
                comparisonResult = await comparisonResultTask.ConfigureAwait(false);
            }).ConfigureAwait(false);

            return comparisonResult;
        }
    }

    /// <summary>
    /// Only the Successful and Failed factories can create it, and its properties cannot be set
    /// from outside. A Failed result always has a null Bitmap.
    /// </summary>
    public class ImageComparerLoadingBitmapSourceResult
    {
        public static ImageComparerLoadingBitmapSourceResult Successful(Connecter.IO.FilePath filePath, BitmapSource bitmap)
        {
            return new ImageComparerLoadingBitmapSourceResult(ImageComparerLoadingBitmapSourceStatus.Success, filePath, bitmap);
        }

        public static ImageComparerLoadingBitmapSourceResult Failed(ImageComparerLoadingBitmapSourceStatus status, Connecter.IO.FilePath filePath)
        {
            return new ImageComparerLoadingBitmapSourceResult(status, filePath, null);
        }

        public ImageComparerLoadingBitmapSourceStatus Status { get; private set; }
        public Connecter.IO.FilePath FilePath { get; private set; }
        public BitmapSource Bitmap { get; private set; }
        public bool IsSuccessful => Status == ImageComparerLoadingBitmapSourceStatus.Success;

        private ImageComparerLoadingBitmapSourceResult(ImageComparerLoadingBitmapSourceStatus status, Connecter.IO.FilePath filePath, BitmapSource bitmap)
        {
            Status = status;
            FilePath = filePath;
            Bitmap = bitmap;
        }
    }
}
