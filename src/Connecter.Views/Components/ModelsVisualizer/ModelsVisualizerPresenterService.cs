using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Opens items and files in the 3D viewer window, one window at a time. As a feedback tool it
    /// takes the feedback sessions on the models it can show and on their 3D views (scene-state
    /// contexts), which the window's view model shows in its feedback mode.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(IModelsVisualizerPresenterService))]
    internal class ModelsVisualizerPresenterService :
            PreviewToolPresenterServiceBase<IModelsVisualizerPresenterService>,
            IModelsVisualizerPresenterService,
            IFeedbackTool
    {
        private readonly IModelVisualizerFactory mModelVisualizerFactory;

        [ImportingConstructor]
        public ModelsVisualizerPresenterService(IDispatcherService dispatcher, IModelVisualizerFactory modelVisualizerFactory, IFeedbackToolsSuite feedbackToolsSuite)
            : base(dispatcher)
        {
            mModelVisualizerFactory = modelVisualizerFactory;

            // As the video player does: the shared part registers once, when MEF composes it.
            feedbackToolsSuite.RegisterTool(this);
        }

        public FeedbackToolType Type
        {
            get { return FeedbackToolType.Additional; }
        }

        public RelativePriority Priority
        {
            get { return RelativePriority.Low; }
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

        #region IFeedbackTool

        bool IFeedbackTool.Supports(FileExtension format)
        {
            return CanVisualize(format);
        }

        /// <summary>
        /// The contexts the view model shows itself (ProcessCurrentContext): a 3D view, or the
        /// asset when it is a model; any other one it hands on.
        /// </summary>
        bool IFeedbackTool.Supports(FeedbackState feedbackState)
        {
            return feedbackState.CurrentContext.Type == FeedbackContextType.SceneState ||
                   (feedbackState.CurrentContext.Type == FeedbackContextType.Entity &&
                    CanVisualize(feedbackState.CurrentContext.ContextSource.GetTargetFileName(feedbackState.Target).Extension));
        }

        Task IFeedbackTool.OpenAsync(FeedbackTarget target)
        {
            return mDispatcher.SendWorkAsync(() => Show(FeedbackSupportingToolContext.FromFeedbackTarget(target), null, null, true), DispatcherPriority.Normal);
        }

        Task IFeedbackTool.OpenAsync(FeedbackState feedbackState)
        {
            return mDispatcher.SendWorkAsync(() => Show(FeedbackSupportingToolContext.FromFeedbackTarget(feedbackState.Target), null, null, true, feedbackState), DispatcherPriority.Normal);
        }

        #endregion

        private void Show(FeedbackSupportingToolContext context, SceneNavigationState navigationState, ISceneState sceneState, bool showFeedback, FeedbackState feedbackState = null)
        {
            CloseIfAlreadyOpened();

            var window = new ModelsVisualizerWindow(context)
            {
                Owner = Application.Current.MainWindow
            };

            // Registered before ShowWindow, which blocks in ShowDialog until the window closes.
            OnToolOpened(window);
            window.ShowWindow(navigationState, sceneState, showFeedback, feedbackState);
        }
    }
}
