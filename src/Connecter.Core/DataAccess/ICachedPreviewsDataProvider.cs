/*
 * Contract for the preview thumbnail cache, keyed by file path. Lookups return whether a preview
 * exists, the cache item, or the thumbnail bytes. Writes create an item with its first preview,
 * add previews to an item, or update a thumbnail together with the file identity. Cached
 * thumbnails can be deleted for a set of file extensions.
 */
namespace Connecter.DataAccess
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;

    using sybelio.IO;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public interface ICachedPreviewsDataProvider
    {
        Task<bool> HasCachePreviewForFileWithPath(FilePath filePath, CancellationToken cancellation);

        Task<ICacheItem> GetCacheItemByFilePathAsync(FilePath filePath, CancellationToken cancellation);

        Task<byte[]> GetImagePreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation);

        Task<ICacheItem> CreateCacheItemAsync(FilePath filePath, FileIdentity fileIdentity, Size previewSize, byte[] previewData);

        Task AddPreviewToCacheItemAsync(ICacheItem cacheItem, Size previewSize, byte[] previewBytes);

        Task UpdateImagePreviewThumbnailAsync(IImagePreview preview, FileIdentity fileIdentity, Size previewSize, byte[] previewData);

        Task DeleteCachedThumbnailsForExtensionsAsync(IEnumerable<FileExtension> extensions);
    }
}
