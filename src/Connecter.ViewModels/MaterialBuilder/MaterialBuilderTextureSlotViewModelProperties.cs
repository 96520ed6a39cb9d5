using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.MaterialBuilder
{
  /// <summary>
  /// Specifies the names of the properties of the MaterialBuilderTextureSlotViewModel class.
  /// </summary>
  public static class MaterialBuilderTextureSlotViewModelProperties
  {
    /// <summary>
    /// Specifies the name of the HasTexture property of the MaterialBuilderTextureSlotViewModel class.
    /// </summary>
    public const string HasTexture = "HasTexture";
  }
}
