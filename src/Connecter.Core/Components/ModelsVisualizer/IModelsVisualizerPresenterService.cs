/*
 * Contract for opening the 3D model visualizer on a catalog item or a file path, optionally
 * restoring a navigation state and a scene state. CanVisualize lets callers check a file extension
 * before asking.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public interface IModelsVisualizerPresenterService : IPreviewToolPresenterService
    {
        void Visualize(IBaseItem item, SceneNavigationState navigationState = null, ISceneState sceneState = null);
        void Visualize(FilePath filePath, SceneNavigationState navigationState = null, ISceneState sceneState = null);
        void VisualizeWithFeedback(IBaseItem item, SceneNavigationState navigationState = null, ISceneState sceneState = null);
        bool CanVisualize(FileExtension fileExtension);
    }
}
