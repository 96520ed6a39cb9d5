/*
 * Turns a file path into a LoadingBitmapSourceResult by asking the injected preview generator for
 * a full-size preview or a thumbnail. Both methods follow the same order. They reject an empty
 * path, check the extension against the generator, start the generation task and attach an
 * error-logging continuation. Then they await the task and map the outcome to a status. Apart from
 * the generator nothing is kept between calls, so one instance can serve several loads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;

namespace Connecter.Components.DuplicateAssetsFinder
{
    public class ImageLoader
    {
        private readonly IPreviewsGenerator mPreviewGenerator;

        public ImageLoader(IPreviewsGenerator previewGenerator)
        {
            mPreviewGenerator = previewGenerator;
        }

        /// <summary>
        /// Loads a full-size preview. A null or empty path gives FilePathIsEmpty before the
        /// generator is touched. An unsupported extension, or a result whose IsSuccessful is false,
        /// falls through to NotLoaded. An exception from the awaited task gives UnexpectedError. On
        /// success the original size is the returned bitmap's pixel size, so a 4000×3000 preview
        /// yields Size(4000, 3000).
        /// </summary>
        public async Task<LoadingBitmapSourceResult> LoadImageAsync(FilePath filePath, CancellationToken cancellationToken)
        {
            if (filePath.IsNullOrEmpty())
            {
                return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.FilePathIsEmpty, filePath);
            }

            if (mPreviewGenerator.IsImageFormatSupported(filePath.FileExtension))
            {
                var imageGenerationAndCachingAsyncTask = mPreviewGenerator.GenerateFullSizePreviewForAsync(filePath, cancellationToken);
                // The logging continuation hangs off the same task that is awaited below, so one
                // failure is both logged and turned into UnexpectedError.
                imageGenerationAndCachingAsyncTask.ContinueOnDefaultContext().OnError(ex => Log.Error(ex, "Error while loading image {0}", filePath));

                try
                {
                    GeneratePreviewResult generatePreviewResult = await imageGenerationAndCachingAsyncTask.ConfigureAwait(false);
                    if (generatePreviewResult.IsSuccessful)
                    {
                        return LoadingBitmapSourceResult.Successful(filePath, generatePreviewResult.Bitmap,
                                                                    new Size(generatePreviewResult.Bitmap.PixelWidth,
                                                                             generatePreviewResult.Bitmap.PixelHeight));
                    }
                }
                catch (Exception)
                {
                    return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.UnexpectedError, filePath);
                }
            }
            return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.NotLoaded, filePath);
        }

        /// <summary>
        /// Uses the same status mapping as LoadImageAsync, except that any task that completes
        /// without an exception counts as success. The original size comes from the thumbnail data,
        /// not from the bitmap's pixels.
        /// </summary>
        public async Task<LoadingBitmapSourceResult> LoadThumbnailAsync(FilePath filePath, CancellationToken cancellationToken)
        {
            if (filePath.IsNullOrEmpty())
            {
                return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.FilePathIsEmpty, filePath);
            }

            if (mPreviewGenerator.IsImageFormatSupported(filePath.FileExtension))
            {
                Task<ThumbnailData> imageGenerationAndCachingAsyncTask = mPreviewGenerator.GenerateThumbnailPreviewForAsync(filePath, cancellationToken);
                imageGenerationAndCachingAsyncTask.ContinueOnDefaultContext().OnError(ex => Log.Error(ex, "Error while loading image {0}", filePath));

                try
                {
                    ThumbnailData generatePreviewResult = await imageGenerationAndCachingAsyncTask.ConfigureAwait(false);
                    return LoadingBitmapSourceResult.Successful(filePath, generatePreviewResult.Bitmap, generatePreviewResult.OriginalImageSize);
                }
                catch (Exception)
                {
                    return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.UnexpectedError, filePath);
                }
            }
            return LoadingBitmapSourceResult.Failed(LoadingBitmapSourceStatus.NotLoaded, filePath);
        }
    }
}
