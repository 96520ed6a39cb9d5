/*
 * Result types for preview generation and retrieval. GenerateAdditionalPreviewsResult wraps a
 * sequence of image file paths. GeneratePreviewResult and GetPreviewImageResult each pair a status
 * with a bitmap; Successful sets the bitmap, Failed leaves it null, and shared failure instances
 * are built once through Failed. ToGetPreviewResult turns a generation result into a retrieval
 * result, carrying the bitmap over only on success.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public class GenerateAdditionalPreviewsResult
    {
        /// <summary>
        /// The sequence passed in is kept as given, so a lazy sequence runs its query again on each
        /// HasImages read and for each consumer.
        /// </summary>
        public readonly IEnumerable<FilePath> ImageFilePaths;
        public static GenerateAdditionalPreviewsResult FromFullPaths(IEnumerable<string> imageFullPaths)
        {
            // Converts the full path strings with ToFilePaths before wrapping them.
            return new GenerateAdditionalPreviewsResult(imageFullPaths.ToFilePaths());
        }
        
        /// <summary>
        /// Any() stops at the first element, so this is true for any non-empty sequence without
        /// enumerating the whole of it.
        /// </summary>
        public bool HasImages { get { return ImageFilePaths.Any(); } }
        public GenerateAdditionalPreviewsResult(IEnumerable<FilePath> imageFilePaths)
        {
            ImageFilePaths = imageFilePaths;
        }

        /// <summary>
        /// Shared result with no images, so its HasImages is false.
        /// </summary>
        public static GenerateAdditionalPreviewsResult Empty = new GenerateAdditionalPreviewsResult(Enumerable.Empty<FilePath>());
    }

    public class GeneratePreviewResult
    {
        /// <summary>
        /// Fixes the status to Sucess, so IsSuccessful is true and Bitmap is the given bitmap.
        /// </summary>
        public static GeneratePreviewResult Successful(BitmapSource bitmap)
        {
            return new GeneratePreviewResult(ImageGenerationStatus.Sucess, bitmap);
        }

        /// <summary>
        /// Bitmap is null for every result made here; passing Sucess gives IsSuccessful true with a
        /// null Bitmap.
        /// </summary>
        public static GeneratePreviewResult Failed(ImageGenerationStatus status)
        {
            return new GeneratePreviewResult(status, null);
        }

        /// <summary>
        /// One shared instance per failure status, created when the type is initialised; the
        /// private setters keep them unchanged after that.
        /// </summary>
        public static readonly GeneratePreviewResult ImageMissing = Failed(ImageGenerationStatus.ImageMissing);
        public static readonly GeneratePreviewResult ImageNotReadable = Failed(ImageGenerationStatus.ImageNotReadable);
        public static readonly GeneratePreviewResult ImageNotSupported = Failed(ImageGenerationStatus.ImageNotSupported);
        public static readonly GeneratePreviewResult ImageNotAccessible = Failed(ImageGenerationStatus.ImageNotAccessible);
        public static readonly GeneratePreviewResult PreviewSizeNotSupported = Failed(ImageGenerationStatus.PreviewSizeNotSupported);
        public static readonly GeneratePreviewResult FileContentNotAvailableOnDisk = Failed(ImageGenerationStatus.FileContentNotAvailableOnDisk);

        /// <summary>
        /// Success is decided by Status alone, not by whether Bitmap is non-null.
        /// </summary>
        public bool IsSuccessful { get { return Status == ImageGenerationStatus.Sucess; } }
        public bool HasFailed { get { return !IsSuccessful; } }
        public ImageGenerationStatus Status { get; private set; }
        public BitmapSource Bitmap { get; private set; }

        /// <summary>
        /// Private, so results can only come from Successful, Failed or the shared instances.
        /// </summary>
        private GeneratePreviewResult(ImageGenerationStatus status, BitmapSource bitmap)
        {
            Status = status;
            Bitmap = bitmap;
        }
    }

    public static class GeneratePreviewResultExtensions
    {
        /// <summary>
        /// On success the bitmap becomes Image; otherwise the status picks a shared
        /// GetPreviewImageResult failure instance with a null Image. For example, Status
        /// ImageMissing returns GetPreviewImageResult.ImageMissing. A null argument throws
        /// NullReferenceException at the IsSuccessful read.
        /// </summary>
        public static GetPreviewImageResult ToGetPreviewResult(this GeneratePreviewResult generatePreviewResult)
        {
            if (generatePreviewResult.IsSuccessful)
                return GetPreviewImageResult.Successful(generatePreviewResult.Bitmap);

            switch (generatePreviewResult.Status)
            {
                case ImageGenerationStatus.ImageMissing: return GetPreviewImageResult.ImageMissing;
                case ImageGenerationStatus.ImageNotAccessible: return GetPreviewImageResult.ImageNotAccessible;
                case ImageGenerationStatus.PreviewSizeNotSupported: return GetPreviewImageResult.PreviewSizeNotSupported;
                case ImageGenerationStatus.FileContentNotAvailableOnDisk: return GetPreviewImageResult.FileContentNotAvailableOnDisk;
                // Every unlisted failure status, including ImageNotSupported and
                // ImageNotReadable, becomes ImageNotReadable.
                default: return GetPreviewImageResult.ImageNotReadable;
            }
        }
    }
    /// <summary>
    /// Mirrors GeneratePreviewResult on the retrieval side, exposing the bitmap as Image and having
    /// no shared ImageNotSupported instance.
    /// </summary>
    public class GetPreviewImageResult
    {
        public static GetPreviewImageResult Successful(BitmapSource bitmap)
        {
            return new GetPreviewImageResult(GetPreviewImageStatus.Sucess, bitmap);
        }

        public static GetPreviewImageResult Failed(GetPreviewImageStatus status)
        {
            return new GetPreviewImageResult(status, null);
        }

        public static readonly GetPreviewImageResult ImageMissing = Failed(GetPreviewImageStatus.ImageMissing);
        public static readonly GetPreviewImageResult ImageNotReadable = Failed(GetPreviewImageStatus.ImageNotReadable);
        public static readonly GetPreviewImageResult ImageNotAccessible = Failed(GetPreviewImageStatus.ImageNotAccessible);
        public static readonly GetPreviewImageResult PreviewSizeNotSupported = Failed(GetPreviewImageStatus.PreviewSizeNotSupported);
        public static readonly GetPreviewImageResult FileContentNotAvailableOnDisk = Failed(GetPreviewImageStatus.FileContentNotAvailableOnDisk);

        /// <summary>
        /// As with GeneratePreviewResult, success depends on Status only.
        /// </summary>
        public bool IsSuccessful { get { return Status == GetPreviewImageStatus.Sucess; } }
        public bool HasFailed { get { return !IsSuccessful; } }
        public GetPreviewImageStatus Status { get; private set; }
        public BitmapSource Image { get; private set; }

        private GetPreviewImageResult(GetPreviewImageStatus status, BitmapSource image)
        {
            Status = status;
            Image = image;
        }
    }
}
