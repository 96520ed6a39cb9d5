/*
 * Code Contracts contract class for IItemPreviewsCache, linked through `ContractClassFor`; its
 * members are empty stubs with no behaviour of their own.
 */
using System.Diagnostics.Contracts;

using Connecter.Model.BusinessObjects;

using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    [ContractClassFor(typeof(IItemPreviewsCache))]
    abstract class IItemPreviewsCacheContract : IItemPreviewsCache
    {
        /// <summary>
        /// The out parameter must be assigned, so the stub reports a miss with a null thumbnail.
        /// </summary>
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
