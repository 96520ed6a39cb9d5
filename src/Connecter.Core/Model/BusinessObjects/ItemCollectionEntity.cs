/*
 * Models a user's named collection of items, optionally inside a group, where membership is a list
 * of link entities pairing an item ID with this collection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
  public class ItemCollectionEntity
  {
    public long ID { get; private set; }
    public long UserID { get; set; }
    public string Name { get; set; }
    public long? GroupID { get; set; }
    public IList<ItemsItemCollectionsEntity> ItemsItemCollections { get; set; }

    #region Ctor

    private ItemCollectionEntity()
    {
      ItemsItemCollections = new List<ItemsItemCollectionsEntity>();
    }

    public ItemCollectionEntity(string name, long? groupID)
    {
      Name = name;
      GroupID = groupID;
      ItemsItemCollections = new List<ItemsItemCollectionsEntity>();
    }

    #endregion

    #region Item managing functions

    /// <summary>
    /// Does not check for duplicates; use AddItemsIfNotAlreadyAdded for that. The link copies
    /// this.ID, which is 0 until the collection has been assigned one.
    /// </summary>
    public ItemsItemCollectionsEntity AddItem(long itemID)
    {
      var newLink = new ItemsItemCollectionsEntity { ItemID = itemID, ItemCollectionID = this.ID, ItemCollection = this };
      ItemsItemCollections.Add(newLink);
      return newLink;
    }

    /// <summary>
    /// Removes only the first link with that item ID and reports whether one was found.
    /// </summary>
    public bool RemoveItem(long itemID)
    {
      ItemsItemCollectionsEntity link = ItemsItemCollections.FirstOrDefault(l => l.ItemID == itemID);
      if (link != null)
      {
        ItemsItemCollections.Remove(link);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Item IDs that are not members are skipped silently.
    /// </summary>
    public void RemoveItemIDs(IEnumerable<long> itemIDs)
    {
      foreach (var itemID in itemIDs)
      {
        RemoveItem(itemID);
      }
    }

    /// <summary>
    /// Scans the current links for each ID, so an ID repeated in the input is added once: for input
    /// 5, 5 the second 5 finds the link created by the first.
    /// </summary>
    public void AddItemsIfNotAlreadyAdded(IEnumerable<long> itemIDs)
    {
      foreach (var itemID in itemIDs)
      {
        if (!ItemsItemCollections.Any(i => i.ItemID == itemID))
        {
          AddItem(itemID);
        }
      }
    }
    #endregion
  }
}
