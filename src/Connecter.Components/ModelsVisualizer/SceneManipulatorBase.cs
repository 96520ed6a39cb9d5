/*
 * Shared base for scene manipulators: it records pressed keys and the active mouse button in an
 * InputState, remembers the last mouse position, forwards each input event to an overridable hook,
 * and exposes the camera, light, viewport and bounds of the SceneContext. Initialize must run
 * first, because those shortcuts and Dispose dereference SceneContext and RenderingSettings.
 * Initialize stores both, computes the rotation step, subscribes to rendering-setting changes and
 * calls OnInitialized; Start later calls OnStarted. Dispose removes the subscription before
 * calling Dispose(bool).
 */
using System;
using Sybelio.Graphics;
using OpenTK;
using System.Windows.Input;
using Connecter.Input;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Base class for all classes that control a scene manipulator 
    /// e..g. a navigation controller that changes the camera or the light.
    /// </summary>
    /// <seealso cref="Connecter.Input.IInputHandler" />
    /// <seealso cref="Connecter.Input.IKeyInputHandler" />
    /// <seealso cref="Connecter.Input.IMouseInputHandler" />
    internal abstract class SceneManipulatorBase : ISceneManipulator, IKeyInputHandler, IMouseInputHandler, IDisposable
    {
        #region Construction

        /// <summary>
        /// The full type name gives each concrete manipulator type a distinct ID.
        /// </summary>
        public string ID => GetType().FullName;

        protected SceneManipulatorBase()
        {
            InputState = new InputState();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Radians per pixel of mouse movement, set in Initialize from the viewport width.
        /// </summary>
        protected double RotationAngle { get; private set; }

        /// <summary>
        /// Set on button down and after every move, so OnMouseMove always sees the position from
        /// the previous event.
        /// </summary>
        protected double PrevMouseX { get; private set; }
        protected double PrevMouseY { get; private set; }

        protected ICamera Camera => SceneContext.ActiveCamera;

        protected ILight Light => SceneContext.ActiveLight;

        protected Viewport Viewport => SceneContext.Viewport;

        protected InputState InputState { get; private set; }

        protected AxisAlignedBoundingBox SceneBoundingBox => SceneContext.SceneBoundingBox;

        protected SceneContext SceneContext { get; private set; }

        protected IModelRenderingSettings RenderingSettings { get; private set; }

        private Vector3 mPivot;
        /// <summary>
        /// The setter runs OnPivotChanged on every assignment, even when the value is unchanged;
        /// the camera controller relies on this to move its look-at target.
        /// </summary>
        protected Vector3 Pivot
        {
            get { return mPivot; }
            set
            {
                mPivot = value;
                OnPivotChanged();
            }
        }
        #endregion

        #region Methods

        public void Initialize(IModelRenderingSettings renderingSettings, SceneContext sceneContext)
        {
            RenderingSettings = renderingSettings;
            SceneContext = sceneContext;
            // 2.5π spread over the viewport width, so dragging across the full width turns 450°; a
            // width of 900 gives about 0.0087 radians per pixel.
            RotationAngle = (Math.PI * 2.5) / SceneContext.Viewport.Width;

            // Subscribed here and removed only in Dispose, so an initialized manipulator keeps
            // receiving setting changes until it is disposed.
            RenderingSettings.Parameters.ParamValueChanging += OnRenderingSettingsParamValueChangingEventHandler;

            OnInitialized();
        }

        protected virtual void OnInitialized()
        {

        }

        public void Start()
        {
            OnStarted();
        }

        protected virtual void OnStarted()
        {
        }

        public virtual void SaveState(SceneNavigationState state)
        {
        }

        public virtual void SetState(SceneNavigationState state)
        {
        }

        public bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent)
        {
            PrevMouseX = mouseInputEvent.X;
            PrevMouseY = mouseInputEvent.Y;

            // Only one button is tracked; a second press replaces the first.
            InputState.ActiveMouseButton = mouseInputEvent.Button;

            return OnMouseButtonDown(mouseInputEvent.Button, mouseInputEvent.X, mouseInputEvent.Y);
        }

        protected virtual bool OnMouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            return false;
        }

        public bool MouseButtonUp(MouseButtonInputEvent mouseInputEvent)
        {
            // Releasing any button clears the active button, even if it is not the one recorded.
            InputState.ActiveMouseButton = null;

            return OnMouseButtonUp(mouseInputEvent.Button, mouseInputEvent.X, mouseInputEvent.Y);
        }

        protected virtual bool OnMouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            return false;
        }

        public bool MouseMove(MouseMoveInputEvent mouseMoveInputEvent)
        {
            // The hook runs before the previous position is updated, and the update happens
            // whether or not the move was handled.
            bool result = OnMouseMove(mouseMoveInputEvent.X, mouseMoveInputEvent.Y);

            PrevMouseX = mouseMoveInputEvent.X;
            PrevMouseY = mouseMoveInputEvent.Y;

            return result;
        }

        protected abstract bool OnMouseMove(double x, double y);

        public bool MouseWheel(MouseWheelInputEvent mouseWheelInputEvent)
        {
            return OnMouseWheel(mouseWheelInputEvent.Delta);
        }

        protected virtual bool OnMouseWheel(int delta)
        {
            return false;
        }

        public bool KeyDown(KeyInputEvent keyInputEvent)
        {
            // InputState is updated before the hook, so overrides already see the key as down.
            InputState.KeyDown(keyInputEvent.Key);
            return OnKeyDown(keyInputEvent);
        }

        protected virtual bool OnKeyDown(KeyInputEvent keyInputEvent)
        {
            return false;
        }

        public bool KeyUp(KeyInputEvent keyInputEvent)
        {
            InputState.KeyUp(keyInputEvent.Key);
            return OnKeyUp(keyInputEvent);
        }

        protected virtual bool OnKeyUp(KeyInputEvent keyInputEvent)
        {
            return false;
        }

        protected virtual void OnPivotChanged()
        {

        }

        protected virtual void OnRenderingSettingsParamValueChanging(ParamValueChangingEventArgs e)
        {

        }

        private void OnRenderingSettingsParamValueChangingEventHandler(object sender, ParamValueChangingEventArgs e)
        {
            OnRenderingSettingsParamValueChanging(e);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            RenderingSettings.Parameters.ParamValueChanging -= OnRenderingSettingsParamValueChangingEventHandler;

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
