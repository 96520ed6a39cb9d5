using System.Windows;

namespace Connecter.Model
{
    /// <summary>
    /// A cache to draw a HQ image without re-rendering it from the vector image
    /// </summary>
    public interface IWebProductPreviewsCache
    {
        IBitmapCacheBlock NullBlock { get; }

        /// <summary>
        /// Blocks from AllocateBlock must be given back through DeallocateBlock.
        /// </summary>
        IBitmapCacheBlock AllocateBlock(int blockID);

        void DeallocateBlock(IBitmapCacheBlock block);
    }
}
