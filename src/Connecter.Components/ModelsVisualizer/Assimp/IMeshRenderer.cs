/*
 * Disposable mesh renderer of a given type; Update and Render both take an int time value, and
 * Render also takes a SceneContext.
 */
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal interface IMeshRenderer : System.IDisposable
    {
        MeshRendererType Type { get; }
        void Initialize();
        void Update(int timeValue);
        void Render(SceneContext sceneContext, int timeValue);
    }
}
