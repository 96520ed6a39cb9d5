/*
 * Base class for scene manipulators. Public ISceneManipulator calls update shared input state and
 * the previous mouse position, then call protected hooks that subclasses override. The expected
 * order is construction, Initialize with a SceneContext, Start, and then input events. Camera,
 * Light, Viewport and SceneBoundingBox read through SceneContext each time, so they are
 * unavailable before Initialize.
 */
using Connecter.Components.ModelsVisualizer;
using Sybelio.Graphics;
using OpenTK;
using System;
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
    internal abstract class SceneManipulatorBase : ISceneManipulator
    {
        #region Fields

        private Vector3 mPivot;

        #endregion

        #region Properties

        /// <summary>
        /// Radians per pixel of drag. Dragging across the full viewport width turns by 2.5 * pi.
        /// </summary>
        protected double RotationAngle
        {
            get;
            private set;
        }

        /// <summary>
        /// Set on button press and after each move, so the move hooks can compare the current point
        /// against it.
        /// </summary>
        protected double PrevMouseX
        {
            get;
            private set;
        }

        protected double PrevMouseY
        {
            get;
            private set;
        }

        protected ICamera Camera
        {
            get { return SceneContext.ActiveCamera; }
        }

        protected ILight Light
        {
            get { return SceneContext.ActiveLight; }
        }

        protected Viewport Viewport
        {
            get { return SceneContext.Viewport; }
        }

        protected InputState InputState
        {
            get;
            private set;
        }

        protected AxisAlignedBoundingBox SceneBoundingBox
        {
            get { return SceneContext.SceneBoundingBox; }
        }

        protected SceneContext SceneContext
        {
            get;
            private set;
        }

        /// <summary>
        /// The setter runs OnPivotChanged every time, even when the value is the same.
        /// </summary>
        protected Vector3 Pivot
        {
            get
            {
                return mPivot;
            }
            set
            {
                mPivot = value;
                OnPivotChanged();
            }
        }

        #endregion

        #region Constructors

        protected SceneManipulatorBase()
        {
            InputState = new InputState();
        }

        #endregion

        #region ISceneManipulator Members

        /// <summary>
        /// SceneContext is set before OnInitialized runs, so subclasses can use the camera there.
        /// For an 800-pixel-wide viewport, RotationAngle is 2.5 * pi / 800, about 0.0098.
        /// </summary>
        public void Initialize(SceneContext sceneContext)
        {
            SceneContext = sceneContext;
            RotationAngle = Math.PI * 2.5 / SceneContext.Viewport.Width;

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

        /// <summary>
        /// Storing the press point first means the first drag is measured from where the button
        /// went down.
        /// </summary>
        public bool MouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            PrevMouseX = x;
            PrevMouseY = y;

            InputState.ActiveMouseButton = mouseButton;

            return OnMouseButtonDown(mouseButton, x, y);
        }

        /// <summary>
        /// Handler for MouseDown event.
        /// </summary>
        /// <param name="mouseButton">Mouse button.</param>
        protected virtual bool OnMouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            // False means the view did not change.
            return false;
        }

        public bool MouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            // Clearing the button stops drag handling in subclasses that check
            // HasActiveMouseButton.
            InputState.ActiveMouseButton = null;

            return OnMouseButtonUp(mouseButton, x, y);
        }

        /// <summary>
        /// Handler for MouseUp event.
        /// </summary>
        /// <param name="mouseButton">Mouse button.</param>
        protected virtual bool OnMouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            return false;
        }

        public bool MouseMove(double x, double y)
        {
            // The hook runs before the previous position is updated, so it sees both the old point
            // and the new one.
            bool changed = OnMouseMove(x, y);

            PrevMouseX = x;
            PrevMouseY = y;

            return changed;
        }

        /// <summary>
        /// Handles mouse move event.
        /// </summary>
        /// <param name="x">X coordinate in viewport space.</param>
        /// <param name="y">Y coordinate in viewport space.</param>
        protected abstract bool OnMouseMove(double x, double y);

        public bool MouseWheel(int delta)
        {
            return OnMouseWheel(delta);
        }

        protected virtual bool OnMouseWheel(int delta)
        {
            return false;
        }

        public bool KeyDown(Key key)
        {
            // The key state is updated before the hook, so subclasses see the key as pressed.
            InputState.KeyDown(key);

            return OnKeyDown(key);
        }

        /// <summary>
        /// Handler for key down event.
        /// </summary>
        /// <param name="key">Key code</param>
        protected virtual bool OnKeyDown(Key key)
        {
            return false;
        }

        public bool KeyUp(Key key)
        {
            // The key state is updated before the hook, so subclasses see the key as released.
            InputState.KeyUp(key);

            return OnKeyUp(key);
        }

        /// <summary>
        /// Handler for key up event.
        /// </summary>
        /// <param name="key">Key code</param>
        protected virtual bool OnKeyUp(Key key)
        {
            return false;
        }

        protected virtual void OnPivotChanged()
        {

        }

        #endregion
    }
}
