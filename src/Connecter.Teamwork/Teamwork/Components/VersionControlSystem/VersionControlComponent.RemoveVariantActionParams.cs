/*
 * Carries the item and the one version variant that RemoveVariantAction removes. The item is also
 * passed to the action's base constructor.
 */
using Connecter.Cryptography;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveVariantActionParams
  {
    #region Properties

    public IBaseItem Item
    {
      get;
      private set;
    }

    public IVersionVariant Variant
    {
      get;
      private set;
    }

    #endregion

    public RemoveVariantActionParams(IBaseItem item, IVersionVariant variant)
    {
      Item = item;
      Variant = variant;
    }
  }
}
