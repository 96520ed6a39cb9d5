/*
 * Contract for a disposable mesh renderer: it is given shader programs at initialization, then
 * updated and drawn for a time value using rendering settings and a scene context.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface IMeshRenderer : IDisposable
    {
        void Initialize(ShaderProgramsManager shaderProgramsManager);
        void Update(int timeValue);
        void Render(IModelRenderingSettings renderingSettings, SceneContext sceneContext, int timeValue);
    }
}
