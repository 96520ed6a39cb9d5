/*
 * A tag key and a value, each paired with its display text.
 */
namespace Connecter.Model.Items
{
  public interface IUAssetTagValuePairInfo
  {
    string Key { get; }
    
    string KeyDisplayName { get; }

    string Value { get; }

    string ValueDisplayText { get; }
  }
}
