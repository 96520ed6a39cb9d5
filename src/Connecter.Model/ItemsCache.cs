/*
 * Shared cache, exported once per MEF container, that maps file paths to weakly held items so they
 * can be found by path without being kept alive. Each access takes the base lock, and path changes
 * announced on the message bus re-key an entry from its old path to the item's current path.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using sybelio.Diagnostics;

namespace Connecter.Model
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IItemsCache))]
  public class ItemsCache : WeakReferencesCacheBase<FilePath, BaseItem>, IItemsCache
  {
    #region public API

    public IEnumerable<BaseItem> Items
    {
      // Returns an array snapshot of the items whose weak references are still alive, so callers
      // can enumerate it after the lock is released.
      get { using (AcquireLock()) return Objects.Values.Where(wr => wr.IsAlive).Select(wr => wr.Target).Cast<BaseItem>().ToArray(); }
    }

    public ItemsCache()
    {
      MessageBus.RegistedMessageHandler<ItemFullPathChangedMessage>(OnItemFullPathChangedMessage);
    }

    public bool TryGetItem(FilePath filePath, out BaseItem item)
    {
      using (AcquireLock())
        return TryGetObjectCore(filePath, out item);
    }

    public bool TryAddItem(BaseItem bitem)
    {
      using (AcquireLock())
      {
        // An existing entry for the same path wins: the new item is not stored and false is
        // returned.
        if (!ContainsObjectCore(bitem.FilePath))
        {
          AddObjectCore(bitem, bitem.FilePath);
          return true;
        }

        return false;
      }
    }

    protected override FilePath KeySelector(BaseItem obj)
    {
      return obj.FilePath;
    }

    protected override bool HandleObjectKeysOverlap(FilePath item1Key, BaseItem item1, FilePath item2Key, BaseItem item2)
    {
      return item2Key != item2.FilePath
        && UpdateObjectKey(item2Key, item2.FilePath);
    }

    #endregion

    private void OnItemFullPathChangedMessage(ItemFullPathChangedMessage evnt)
    {
      using (AcquireLock())
        UpdateObjectKey(evnt.OldItemPath, evnt.Item.FilePath);
    }
  }
}
