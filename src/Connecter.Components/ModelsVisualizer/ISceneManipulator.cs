/*
 * Scene navigation driven by input, implementing each key and mouse handler interface from
 * Connecter.Input. It is given rendering settings and a SceneContext through Initialize, has a
 * Start call, and saves or applies its state through a SceneNavigationState.
 */
using Connecter.IO;
using Sybelio.OpenGL;
using OpenTK;
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface ISceneManipulator : Connecter.Input.IInputHandler, Connecter.Input.IKeyInputHandler, Connecter.Input.IKeyDownInputHandler, Connecter.Input.IKeyUpInputHandler, Connecter.Input.IMouseInputHandler, Connecter.Input.IMouseButtonDownInputHandler, Connecter.Input.IMouseButtonUpInputHandler, Connecter.Input.IMouseMoveInputHandler, Connecter.Input.IMouseWheelInputHandler, System.IDisposable
    {
        string ID { get; }
        void Initialize(IModelRenderingSettings renderingSettings, SceneContext sceneContext);
        void Start();
        void SaveState(SceneNavigationState state);
        void SetState(SceneNavigationState state);
    }
}
