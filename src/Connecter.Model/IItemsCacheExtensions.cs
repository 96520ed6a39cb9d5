/*
 * Runs a callback with the cached item for a file path, and does nothing when the cache holds no
 * item for that path.
 */
using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IItemsCacheExtensions
    {
        public static void OnItem(this IItemsCache itemsCache, FilePath filePath, Action<BaseItem> onItemFound)
        {
            BaseItem item = null;

            if (itemsCache.TryGetItem(filePath, out item))
            {
                onItemFound(item);
            }
        }
    }
}
