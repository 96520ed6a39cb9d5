/*
 * Stores a serialized dynamic subset as a string for one user, identified by a freshly generated
 * Guid.
 */
namespace Connecter.Model.BusinessObjects
{
  public class DynamicSubsetEntity
  {
    public long ID { get; private set; }
    public string Guid { get; private set; }
    public long UserID { get; set; }
    public string Data { get; set; }

    private DynamicSubsetEntity() { }

    public DynamicSubsetEntity(string data)
    {
      Data = data;
      Guid = GuidGenerator.NewStringGuid();
    }
  }
}
