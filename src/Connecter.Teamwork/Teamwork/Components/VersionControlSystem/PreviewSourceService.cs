/*
 * Turns image files and bitmaps into version preview sources, each carrying image bytes plus an
 * optional thumbnail. GetPreviewSourceFromFileAsync takes one of two paths. Formats the generator
 * can render, other than GIF, are rendered at full size and passed to GetPreviewSourceFromImage,
 * which caps the size and then has GetPreviewSource encode the image and thumbnail as JPEG. Every
 * other file keeps its raw bytes and gets a generated thumbnail when one exists.
 * CreateVersionPreviewSourceForItem and GetThumbnailAsync serve the item-based case, and none of
 * the static methods share state.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal static class PreviewSourceService
    {
        public static byte[] GetImageData(BitmapSource image)
        {
            return image.GetImageData(BitmapSourceSaveFormat.Jpeg, BitmapSourceSaveQuality.High);
        }

        public static VersionPreviewSource CreateVersionPreviewSourceForItem(FileName previewFileName, ThumbnailData thumbnailData)
        {
            VersionPreviewThumbnailData versionPreviewThumbnailData = null;
            // Without an image the thumbnail stays null, and the preview source is built from the
            // file name alone.
            if(thumbnailData.HasImage)
            { 
                versionPreviewThumbnailData = new VersionPreviewThumbnailData(GetImageData(thumbnailData.Bitmap), BitmapSourceSaveFormat.Jpeg.GetAssociatedExtension());
            }

            return VersionPreviewSource.FromItem(previewFileName, versionPreviewThumbnailData);
        }

        public static async Task<ThumbnailData> GetThumbnailAsync(IPreviewsGenerator previewsGenerator, FilePath filePath)
        {
            // The 128 here matches the thumbnail size that GetPreviewSource resizes to.
            var options = new ThumbnailGenerationOptions(128, ThumbnailGenerationFlags.Quality, ImageTransparencyOptions.UseSolidColorBackground);
            return await previewsGenerator.GenerateThumbnailPreviewForAsync(filePath, System.Threading.CancellationToken.None, options).ConfigureAwait(false);
        }

        public static async Task<VersionPreviewSource> GetPreviewSourceFromFileAsync(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, FilePath previewFilePath)
        {
            VersionPreviewSource versionPreviewSource = null;
            // GIFs always take the raw-file path below, even when the generator supports them.
            if (previewFilePath.FileExtension.IsGIF() == false && previewsGenerator.IsImageFormatSupported(previewFilePath.FileExtension)) 
            {
                var result = await previewsGenerator.GenerateFullSizePreviewForAsync(previewFilePath, ImageGenerationOptions.None).ConfigureAwait(false);
                if (result.IsSuccessful)
                {
                    versionPreviewSource = GetPreviewSourceFromImage(previewFilePath.FileName, result.Bitmap);
                }
                // A failed render returns null here instead of falling back to the raw-file path
                // below.
                return versionPreviewSource;
            }

            // The file bytes are stored unconverted, so the preview keeps its original format;
            // only the thumbnail is re-encoded as JPEG.
            byte[] previewContent = fileSystem.ReadFileBytes(previewFilePath);
            ThumbnailData thumbnailData = await previewsGenerator.GenerateThumbnailPreviewForAsync(previewFilePath).ConfigureAwait(false);
            VersionPreviewThumbnailData versionPreviewThumbnailData = null;
            if (thumbnailData.HasImage)
            {
                versionPreviewThumbnailData = new VersionPreviewThumbnailData(GetImageData(thumbnailData.Bitmap), BitmapSourceSaveFormat.Jpeg.GetAssociatedExtension());
            }
            versionPreviewSource = VersionPreviewSource.FromImageData(previewFilePath.FileName, previewContent, versionPreviewThumbnailData);

            return versionPreviewSource;
        }

        public static VersionPreviewSource GetPreviewSourceFromImage(FileName sourcePreviewFileName, BitmapSource image)
        {
            // The policy decides when a full-size image is too large, and such images are scaled
            // with Resize(2048) before encoding.
            if (VersionPreviewPolicy.ShouldResizeFullSizePreview(image))
            {
                image = image.Resize(2048);
            }

            return GetPreviewSource(sourcePreviewFileName, image);
        }

        private static VersionPreviewSource GetPreviewSource(FileName sourcePreviewFileName, BitmapSource image)
        {
            var imageData = GetImageData(image);

            byte[] thumbnailData = null;
            if (VersionPreviewPolicy.ShouldResizeThumbnail(image))
            {
                var thumbnailImage = image.Resize(128);
                thumbnailData = GetImageData(thumbnailImage);
            }
            else
            {
                // Images the policy leaves alone reuse the full-size JPEG bytes as their
                // thumbnail, so both refer to the same array.
                thumbnailData = imageData;
            }

            var thumbnailExtension = BitmapSourceSaveFormat.Jpeg.GetAssociatedExtension();
            // Image and thumbnail are both JPEG-encoded, so the name takes the JPEG extension; a
            // source named scan.png becomes scan with that extension.
            var previewFileName = sourcePreviewFileName.ChangeExtension(thumbnailExtension);

            return VersionPreviewSource.FromImageData(previewFileName, imageData, new VersionPreviewThumbnailData(thumbnailData, thumbnailExtension));
        }
    }
}
