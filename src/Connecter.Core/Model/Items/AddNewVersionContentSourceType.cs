/*
 * Names the source of a new version's content; None is 0, so Item, File and Variant take 1, 2 and
 * 3.
 */
namespace Connecter.Model.Items
{
  public enum AddNewVersionContentSourceType
  {
    None = 0,
    Item,
    File,
    Variant
  }
}
