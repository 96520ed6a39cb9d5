/*
 * Declares asynchronous uploading of item preview images. UploadAsync takes the ImageMetadata that
 * GetMetadataAsync returns, along with thumbnail and full-size bitmaps, and returns content links.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal interface IImageFilesUploader
    {
        Task<ImageMetadata> GetMetadataAsync(IBaseItem item, IItemPreview preview);

        Task<ImageFileContentLinks> UploadAsync(IBaseItem item, IItemPreview preview, BitmapSource thumbnail, BitmapSource fullSizeImage, ImageMetadata imageMetadata);
    }
}
