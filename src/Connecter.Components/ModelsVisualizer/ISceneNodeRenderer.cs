/*
 * Disposable renderer with an ID; Render takes the scene context, an int time value and an
 * opaque/transparent filter.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{                                        
    internal interface ISceneNodeRenderer : IDisposable
    {
        #region Props
        string ID { get; }
        #endregion

        #region Methods
        void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions);
        #endregion
    }
}
