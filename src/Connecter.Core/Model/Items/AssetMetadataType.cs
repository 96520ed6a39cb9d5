/*
 * Asset kinds for stored metadata, each pinned to an explicit number from None = 0 to C4d = 10.
 */
namespace Connecter.Model.Items
{
  public enum AssetMetadataType
  {
    None = 0,
    Max = 1,
    Mat = 2,
    Image = 3,
    Zip = 4,
    Rvt = 5,
    Rfa = 6,
    Video = 7,
    Audio = 8,
    Sbsar = 9,
    C4d = 10,
  }
}
