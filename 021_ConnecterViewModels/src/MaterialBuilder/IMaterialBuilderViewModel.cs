using Connecter.Cairo;
using Connecter.IO;
using Connecter.Model.Interactivity;
using Connecter.Model.MaterialBuilder;
using Connecter.Model.Presets;

namespace Connecter.ViewModels.MaterialBuilder
{
  /// <summary>
  /// Initialize takes the viewport size in pixels as two integers.
  /// </summary>
  public interface IMaterialBuilderViewModel : IInteractiveToolViewModel
  {
    void                  Initialize                      (int viewportWidth, int viewportHeight);
  }
}
