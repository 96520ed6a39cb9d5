/*
 * Full-size viewer for the material builder, an interactive tool view model whose one added member
 * is Initialize, taking OpenMaterialBuilderParams.
 */
using Connecter.Components.MaterialBuilder;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;


namespace Connecter.ViewModels.MaterialBuilder
{
  public interface IMaterialBuilderFullSizeViewerViewModel : IInteractiveToolViewModel
  {
    void                  Initialize                      (OpenMaterialBuilderParams prms);
  }
}
