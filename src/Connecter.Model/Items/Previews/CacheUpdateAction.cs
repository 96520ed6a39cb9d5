/*
 * Three options for a preview cache update: do nothing, update only the thumbnail, or create a
 * cache item.
 */
namespace Connecter.Model.Items.Previews
{
    internal enum CacheUpdateAction
    {
        None,
        UpdateThumbnailOnly,
        CreateCacheItem
    }
}
