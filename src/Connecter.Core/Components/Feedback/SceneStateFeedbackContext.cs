/*
 * Feedback context that records rendering settings and a navigation state for a model view.
 * UpdateAsync pushes both back into an IModelVisualizer, putting it into that view.
 */
using System;
using System.Threading.Tasks;
using Connecter.Components.ModelsVisualizer;

namespace Connecter.Components.Feedback
{
    public class SceneStateFeedbackContext : FeedbackContextBase
    {
        public static SceneStateFeedbackContext Entity(DataSet renderingSettings, SceneNavigationState sceneState)
        {
            return Create(renderingSettings, sceneState, FeedbackContextSource.Entity);
        }

        public static SceneStateFeedbackContext Create(DataSet renderingSettings, SceneNavigationState sceneState, FeedbackContextSource contextSource)
        {
            return new SceneStateFeedbackContext(0, GuidGenerator.NewGuid(), renderingSettings, sceneState, contextSource);
        }

        public override FeedbackContextType Type
        {
            get { return FeedbackContextType.SceneState; }
        }

        /// <summary>
        /// Unlike RenderingSettings, this has a public setter, so the navigation state can be
        /// replaced after construction.
        /// </summary>
        public SceneNavigationState SceneNavigationState { get; set; }
        public DataSet RenderingSettings { get; private set; }

        public SceneStateFeedbackContext(long id, Guid guid, DataSet renderingSettings, SceneNavigationState sceneNavigationState, FeedbackContextSource contextSource)
            : base(id, guid, contextSource)
        {
            SceneNavigationState = sceneNavigationState;
            RenderingSettings = renderingSettings;
        }

        /// <summary>
        /// Rendering settings are applied first and awaited before navigation is set. A null value
        /// skips its step, so a context with both values null changes nothing.
        /// </summary>
        public async Task UpdateAsync(IModelVisualizer modelVisualizer) {
            if (RenderingSettings != null)
            {
                await modelVisualizer.SetRenderingSettingAsync(RenderingSettings);
            }
            if (SceneNavigationState != null)
            {
                modelVisualizer.SetNavigationState(SceneNavigationState);
            }
        }
    }
}
