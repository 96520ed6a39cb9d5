/*
 * Max message name constants; through nameof, each equals its own identifier.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal static class MaxMessageNames
  {
    public const string GetMaterialsData = nameof(GetMaterialsData);
    public const string GetMaterialsMetadata = nameof(GetMaterialsMetadata);
  }
}
