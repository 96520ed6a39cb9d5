/*
 * Names and display descriptions for two dedicated instances; through nameof, Global's name is the
 * string "Global".
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal static class DedicatedInstanceNames
  {
    public const string Global = nameof(Global);
    public const string GlobalInstanceDescription = "Global Instance";

    public const string CustomPreview = "Custom Preview";
    public const string CustomPreviewsDescription = "Custom Preview Generator";
  }
}
