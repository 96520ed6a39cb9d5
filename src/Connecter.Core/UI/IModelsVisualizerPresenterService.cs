/*
 * Shows the models visualizer for an item or a directory; CanVisualize lets callers check an item
 * beforehand.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.UI
{
  public interface IModelsVisualizerPresenterService
  {
    #region Methods

    bool CanVisualize(IBaseItem item);

    void Visualize(IBaseItem item);
    
    void Visualize(DirectoryPath directoryPath);

    #endregion
  }
}
