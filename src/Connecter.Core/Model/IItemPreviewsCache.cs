/*
 * Caches thumbnails keyed by preview object, with a Try-pattern lookup, add-or-replace, single
 * removal and a full clear.
 */
using System.Windows.Media.Imaging;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemPreviewsCache
    {
        bool TryGetThumbnail(IImagePreview preview, out BitmapSource thumbnail);
        void AddOrUpdateThumbnail(IImagePreview preview, BitmapSource thumbnail);
        void RemoveThumbnail(IImagePreview preview);
        void ClearThumbnails();
    }
}
