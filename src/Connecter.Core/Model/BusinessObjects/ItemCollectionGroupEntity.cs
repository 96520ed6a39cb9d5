/*
 * Represents a named group owned by a user; the public constructor sets only the name.
 */
namespace Connecter.Model.BusinessObjects
{
  public class ItemCollectionGroupEntity
  {
    public long ID { get; private set; }
    public string Name { get; set; }
    public long UserID { get; set; }

    #region Ctor
    private ItemCollectionGroupEntity() { }
    public ItemCollectionGroupEntity(string name)
      : this()
    {
      Name = name;
    }
    #endregion
  }
}
