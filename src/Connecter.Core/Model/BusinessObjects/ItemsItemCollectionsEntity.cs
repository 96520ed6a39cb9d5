/*
 * Links one item to one item collection.
 */
namespace Connecter.Model.BusinessObjects
{
  public class ItemsItemCollectionsEntity
  {
    public long ItemID { get; set; }
    public long ItemCollectionID { get; set; }
    public ItemCollectionEntity ItemCollection { get; set; }
  }
}
