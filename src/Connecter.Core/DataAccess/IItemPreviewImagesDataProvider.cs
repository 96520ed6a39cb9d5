/*
 * Contract for custom image previews. It reports how and where a preview's image is stored. It
 * asynchronously loads a thumbnail, or a full-size bitmap with generation options, and lists the
 * MD5 hashes of the images stored for an item.
 */
namespace Connecter.DataAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

    using Connecter.Cryptography;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;

    public interface IItemPreviewImagesDataProvider
    {
        ImageStorageType GetStorageType(ICustomImagePreview preview);

        string GetStorageLocation(ICustomImagePreview preview);

        Task<BitmapSource> GetThumbnailAsync(ICustomImagePreview preview, CancellationToken cancellation);

        Task<BitmapSource> GetFullSizeImageAsync(ICustomImagePreview preview, ImageGenerationOptions imageGenerationOptions,
            CancellationToken cancellation);

        Task<IEnumerable<MD5Hash>> GetStoredImagesHashesForItemAsync(IBaseItem item);
    }
}
