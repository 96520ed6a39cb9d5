/*
 * Inputs for RemoveVariantAction: the owning item, and the variant whose stored content is
 * deleted.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveVariantActionParams
  {
    public RemoveVariantActionParams(IBaseItem item, IVersionVariant variant)
    {
      Item = item;
      Variant = variant;
    }

    public IBaseItem Item { get; }
    public IVersionVariant Variant { get; }
  }
}
