/*
 * Contract for opening a full-size viewer for a material source at a given scene navigation state.
 */
using Connecter.Components.ModelsVisualizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.MaterialBuilder
{
  internal interface IMaterialBuilderViewModelBase
  {
    void OpenFullSizeViewer(MaterialSource materialSource, SceneNavigationState sceneNavigationState);
  }
}
