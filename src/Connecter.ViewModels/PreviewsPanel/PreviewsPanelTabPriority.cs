/*
 * Float priorities for preview panel tabs, ranked by value rather than by declaration order.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
  internal static class PreviewsPanelTabPriority
  {
    public const float InteractivePreview = 90;
    public const float Stacks = 80;
    public const float AssetGallery = 70;
    public const float AssetMetadata = 60;
    public const float Materials = 50;
    public const float ExternalFiles = 40;
    public const float RevitFamilies = 30;
    public const float UAssetPackage = 20;
    /// <summary>
    /// InteractivePreviewParameters at 25 falls between RevitFamilies at 30 and UAssetPackage at
    /// 20, despite where it is declared.
    /// </summary>
    public const float InteractivePreviewParameters = 25;
    public const float ZipAssets = 10;
  }
}
