/*
 * Item cache contract: enumerate the items, look one up by FilePath with the Try pattern, and add
 * an item with a bool result.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IItemsCache
    {
        IEnumerable<BaseItem> Items { get; }

        bool TryGetItem( FilePath filePath, out BaseItem item );

        bool TryAddItem( BaseItem item );
    }
}
