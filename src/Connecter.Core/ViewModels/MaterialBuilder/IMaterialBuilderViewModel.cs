/*
 * Material builder view model, an interactive tool initialized with the viewport's width and
 * height.
 */
using Connecter.IO;

namespace Connecter.ViewModels.MaterialBuilder
{
  public interface IMaterialBuilderViewModel : IInteractiveToolViewModel
  {
    void                  Initialize                      (int viewportWidth, int viewportHeight);
  }
}
