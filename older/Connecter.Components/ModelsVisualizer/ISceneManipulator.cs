/*
 * Declares a scene input handler. Initialize hands it a SceneContext, and it then receives mouse
 * and keyboard events, each of which returns a bool.
 */
using System.Windows.Input;

namespace Connecter.Model.ModelsVisualizer
{
    interface ISceneManipulator
    {
        void Initialize(SceneContext sceneContext);
        bool MouseButtonDown(MouseButton mouseButton, double x, double y);
        bool MouseButtonUp(MouseButton mouseButton, double x, double y);
        bool MouseMove(double x, double y);
        bool MouseWheel(int delta);
        bool KeyDown(Key key);
        bool KeyUp(Key key);
    }
}
