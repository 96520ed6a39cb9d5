/*
 * Contract for scene input handling: it is bound to a scene context and started, then fed mouse
 * button, move, wheel and key events, each of which returns a bool flag.
 */
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface ISceneManipulator
    {
        void Initialize(SceneContext sceneContext);
        void Start();
        bool MouseButtonDown(MouseButton mouseButton, double x, double y);
        bool MouseButtonUp(MouseButton mouseButton, double x, double y);
        bool MouseMove(double x, double y);
        bool MouseWheel(int delta);
        bool KeyDown(Key key);
        bool KeyUp(Key key);
    }
}
