/*
 * A model visualizer that takes key, mouse button, move and wheel input through the listed handler
 * interfaces and can raise a close request. It has two Initialize overloads: one plain, and one
 * taking a feedback tool context, navigation state and scene state. EnableFeedback turns feedback
 * on, given a main view model and a state getter. CanDrawMarkups and CanChangeMarkupTypeAsync
 * report what markup actions are possible.
 */
using System;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using sybelio;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IModelsVisualizerViewModel :
        ICloseRequestViewModel,
        IInputHandler,
        IKeyInputHandler,
        IKeyDownInputHandler,
        IKeyUpInputHandler,
        IMouseInputHandler,
        IMouseButtonDownInputHandler,
        IMouseButtonUpInputHandler,
        IMouseMoveInputHandler,
        IMouseWheelInputHandler
    {
        bool CanDrawMarkups { get; }

        /// <summary>
        /// Set by the view while the mouse is over the rendered frame; presses elsewhere do not
        /// start navigating.
        /// </summary>
        bool IsMouseOverViewport { get; set; }

        void Initialize();

        Task<bool> CanChangeMarkupTypeAsync();
        
        void Initialize([NotNull] FeedbackSupportingToolContext context, [NotNull] SceneNavigationState navigationState, [NotNull] ISceneState sceneState);
        void EnableFeedback([NotNull] FeedbackContextsMainViewModel feedbackContextsMainViewModel, Func<FeedbackState> getFeedbackState);
    }
}
