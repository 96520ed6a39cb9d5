/*
 * Implements IItemPreviewsCache with no storage. Every lookup reports a miss with a null
 * thumbnail, and adding, removing or clearing thumbnails has no effect.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;
using sybelio.IO;

namespace Connecter.Model
{
    class DummyItemPreviewsCache : IItemPreviewsCache
    {
        public bool TryGetThumbnail(IImagePreview preview, out BitmapSource thumbnail)
        {
            thumbnail = null;
            return false;
        }

        public void AddOrUpdateThumbnail(IImagePreview preview, BitmapSource thumbnail)
        {
        }

        public void RemoveThumbnail(IImagePreview preview)
        {
        }

        public void ClearThumbnails()
        {
        }
    }
}
