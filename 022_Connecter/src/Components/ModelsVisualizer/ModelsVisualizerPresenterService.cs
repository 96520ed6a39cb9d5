using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Opens items and files in the 3D viewer window, one window at a time.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(IModelsVisualizerPresenterService))]
    internal class ModelsVisualizerPresenterService :
            PreviewToolPresenterServiceBase<IModelsVisualizerPresenterService>,
            IModelsVisualizerPresenterService
    {
        private readonly IModelVisualizerFactory mModelVisualizerFactory;

        [ImportingConstructor]
        public ModelsVisualizerPresenterService(IDispatcherService dispatcher, IModelVisualizerFactory modelVisualizerFactory)
            : base(dispatcher)
        {
            mModelVisualizerFactory = modelVisualizerFactory;
        }

        public bool CanVisualize(FileExtension fileExtension)
        {
            return mModelVisualizerFactory.CanVisualize(fileExtension);
        }

        public void Visualize(IBaseItem item, SceneNavigationState navigationState = null, ISceneState sceneState = null)
        {
            Show(FeedbackSupportingToolContext.ForItem(item), navigationState, sceneState, false);
        }

        public void Visualize(FilePath filePath, SceneNavigationState navigationState = null, ISceneState sceneState = null)
        {
            Show(FeedbackSupportingToolContext.ForFilePath(filePath), navigationState, sceneState, false);
        }

        public void VisualizeWithFeedback(IBaseItem item, SceneNavigationState navigationState = null, ISceneState sceneState = null)
        {
            Show(FeedbackSupportingToolContext.ForItem(item), navigationState, sceneState, true);
        }

        private void Show(FeedbackSupportingToolContext context, SceneNavigationState navigationState, ISceneState sceneState, bool showFeedback)
        {
            CloseIfAlreadyOpened();

            var window = new ModelsVisualizerWindow(context)
            {
                Owner = Application.Current.MainWindow
            };

            // Registered before ShowWindow, which blocks in ShowDialog until the window closes.
            OnToolOpened(window);
            window.ShowWindow(navigationState, sceneState, showFeedback);
        }
    }
}
