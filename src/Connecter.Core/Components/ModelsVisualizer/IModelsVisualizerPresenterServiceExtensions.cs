/*
 * Adds shortcuts to the models visualizer service: CanVisualize checks by the item's extension,
 * and each async overload wraps a synchronous Visualize call in SendWorkAsync at Normal dispatcher
 * priority.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.ModelsVisualizer {
    public static class IModelsVisualizerPresenterServiceExtensions {
        // Extensions //

        public static bool CanVisualize(this IModelsVisualizerPresenterService service, IBaseItem item) {
            // There is no null check, so a null item throws NullReferenceException here instead of
            // returning false.
            return service.CanVisualize(item.Extension);
        }

        public static Task VisualizeAsync(this IModelsVisualizerPresenterService service, IO.FilePath filePath) {
            // Passing null for both trailing arguments gives the plain visualization with no
            // navigation or scene state.
            return service.SendWorkAsync(() => service.Visualize(filePath, null, null), DispatcherPriority.Normal);
        }

        public static Task VisualizeAsync(this IModelsVisualizerPresenterService service, IBaseItem item) {
            return service.SendWorkAsync(() => service.Visualize(item, null, null), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Unlike the other two, this overload forwards the navigation and scene state, both null
        /// unless the caller supplies them.
        /// </summary>
        public static Task VisualizerWithFeedbackAsync(this IModelsVisualizerPresenterService service, IBaseItem item, SceneNavigationState navigationState = null, ISceneState sceneState = null) {
            return service.SendWorkAsync(() => service.VisualizeWithFeedback(item, navigationState, sceneState), DispatcherPriority.Normal);
        }

    }
}
