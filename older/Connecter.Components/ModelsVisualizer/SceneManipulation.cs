/*
 * Turns mouse, wheel and key input into camera, light and environment changes.
 * SceneManipulatorBase records the previous mouse point, held button and keys, then passes each
 * event to a virtual hook; Initialize must run first, since Camera, Light, Viewport and the
 * bounding box come from its SceneContext. Camera controllers pan with the middle button, rotate
 * with the left and step with the wheel around a pivot at the box centre, keeping the camera stack
 * as an original view beneath an initial yaw/pitch view. Other manipulators rotate the environment
 * on Ctrl-left drags and the light about Y on right drags.
 */
using System.Windows.Input;
using Assimp;
using OpenTK;


namespace Connecter.Model.ModelsVisualizer
{
    abstract class SceneManipulatorBase : ISceneManipulator
    {
        public void Initialize(SceneContext sceneContext)
        {
            SceneContext = sceneContext;
            // Radians per pixel of mouse travel, chosen so a drag across the full viewport width
            // turns 2.5π; a 900 pixel viewport gives about 0.00873.
            RotationAngle = (System.Math.PI * 2.5) / SceneContext.Viewport.Width;

            OnInitialized();
        }

        /// <summary>
        /// Setting Pivot calls OnPivotChanged, which camera controllers use to move LookAtTarget
        /// onto it.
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

        protected double RotationAngle { get; private set; }

        protected double PrevMouseX { get; private set; }
        protected double PrevMouseY { get; private set; }

        protected ICamera Camera
        {
            get
            {
                return SceneContext.ActiveCamera;
            }
        }

        protected ILight Light
        {
            get
            {
                return SceneContext.ActiveLight;
            }
        }

        protected Viewport Viewport
        {
            get
            {
                return SceneContext.Viewport;
            }
        }

        protected InputState InputState { get; private set; }

        protected Sybelio.OpenGL.AxisAlignedBoundingBox SceneBoundingBox
        {
            get
            {
                return SceneContext.SceneBoundingBox;
            }
        }

        protected SceneContext SceneContext { get; private set; }

        protected SceneManipulatorBase()
        {
            InputState = new InputState();
        }

        protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Stores the press point as the previous position so the first move is measured from it,
        /// and sets the active button before the hook runs.
        /// </summary>
        public bool MouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            PrevMouseX = x;
            PrevMouseY = y;

            InputState.ActiveMouseButton = mouseButton;
            return OnMouseButtonDown(mouseButton, x, y);
        }

        protected virtual bool OnMouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            return false;
        }

        /// <summary>
        /// Clears the active button before the hook runs, so subclasses see no button held.
        /// </summary>
        public bool MouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            InputState.ActiveMouseButton = null;
            return OnMouseButtonUp(mouseButton, x, y);
        }

        protected virtual bool OnMouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            return false;
        }

        /// <summary>
        /// The hook runs while PrevMouseX and PrevMouseY still hold the last point, so each move
        /// handles only the delta since the previous event; they are updated afterwards.
        /// </summary>
        public bool MouseMove(double x, double y)
        {
            var result = OnMouseMove(x, y);
            PrevMouseX = x;
            PrevMouseY = y;

            return result;
        }

        protected abstract bool OnMouseMove(double x, double y);

        public bool MouseWheel(int delta)
        {
            return OnMouseWheel(delta);
        }

        protected virtual bool OnMouseWheel(int delta)
        {
            return false;
        }

        /// <summary>
        /// InputState is updated before the hook in both key handlers, so hooks see the current
        /// modifier state.
        /// </summary>
        public bool KeyDown(Key key)
        {
            InputState.KeyDown(key);
            return OnKeyDown(key);
        }

        protected virtual bool OnKeyDown(Key key)
        {
            return false;
        }

        public bool KeyUp(Key key)
        {
            InputState.KeyUp(key);
            return OnKeyUp(key);
        }

        protected virtual bool OnKeyUp(Key key)
        {
            return false;
        }

        protected virtual void OnPivotChanged()
        {

        }

        private Vector3 mPivot;
    }

    abstract class CameraControllerBase : SceneManipulatorBase, ICameraController, ICameraControllerInfo
    {
        public abstract string DisplayName { get; }
        protected Vector3 SceneUpVector { get; private set; }

        protected abstract void OnRotateCamera(double x, double y);

        /// <summary>
        /// The private setter calls OnIsActiveChanged only on a real change. The constructor writes
        /// the field directly, so constructing an active controller does not reset the camera.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return mIsActive;
            }
            private set
            {
                if (mIsActive == value)
                {
                    return;
                }

                mIsActive = value;
                OnIsActiveChanged();
            }
        }

        /// <summary>
        /// A real change runs OnFlipYZAxesChanged, which rebuilds the initial view; assigning the
        /// same value does nothing.
        /// </summary>
        public bool FlipYZAxes
        {
            get
            {
                return mFlipYZAxes;
            }
            set
            {
                if (mFlipYZAxes == value)
                {
                    return;
                }

                mFlipYZAxes = value;
                OnFlipYZAxesChanged();
            }
        }

        protected CameraControllerBase(bool isActive)
        {
            mIsActive = isActive;
        }

        public void Activate()
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
        }

        /// <summary>
        /// Pops the top snapshot (the initial view), applies it and pushes it back, so stack depth
        /// is unchanged and the camera returns to the initial view aimed at the pivot. With an
        /// empty stack the restore does nothing and the current view is pushed.
        /// </summary>
        public void ResetCamera()
        {
            if (IsActive && SceneContext != null)
            {
                Camera.RestoreAndPopState();
                Camera.PushState();
                LookAtTarget = Pivot;
            }
        }

        /// <summary>
        /// The middle button pans and the left button rotates; any other button, or a move rejected
        /// by ShouldHandleMouseMove, returns false.
        /// </summary>
        protected override bool OnMouseMove(double x, double y)
        {
            bool retval = false;
            if (ShouldHandleMouseMove(x, y))
            {
                if (InputState.ActiveMouseButton == MouseButton.Middle && InputState.ActiveMouseButton != null)
                {
                    OnPanCamera(x, y);
                    retval = true;
                }
                else if (InputState.ActiveMouseButton == MouseButton.Left && InputState.ActiveMouseButton != null)
                {
                    OnRotateCamera(x, y);
                    retval = true;
                }
            }
            return retval;
        }

        protected override bool OnMouseWheel(int delta)
        {
            if (!IsActive)
            {
                return false;
            }

            return OnMoveCamera(delta);
        }

        /// <summary>
        /// Steps a third of the largest scene box extent per wheel event, whatever the wheel
        /// amount; a 6 by 3 by 9 box gives 3. A positive delta moves forward, and zero or negative
        /// moves backward. LookAtTarget does not move.
        /// </summary>
        protected virtual bool OnMoveCamera(int delta)
        {
            var camera = Camera;
            var step = System.Math.Max(SceneBoundingBox.Depth, System.Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height)) / 3;
            if (delta > 0)
            {
                camera.MoveForward(step);
            }
            else
            {
                camera.MoveBackward(step);
            }

            return true;
        }

        /// <summary>
        /// Scales mouse travel in normalized viewport coordinates by the largest box extent, moving
        /// the camera and LookAtTarget together so later rotations aim at the shifted target. The
        /// horizontal amount is negated, so a drag to the right calls MoveLeft with a negative
        /// distance, shifting both toward Right. A move to a smaller y moves both down by a
        /// positive amount.
        /// </summary>
        protected virtual void OnPanCamera(double x, double y)
        {
            var camera = Camera;

            var normalisedMouse = Viewport.GetNormalizedPosition(x, y);
            var prevNormalizedMouse = Viewport.GetNormalizedPosition(PrevMouseX, PrevMouseY);

            var sceneSize = System.Math.Max(System.Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height), SceneBoundingBox.Depth);

            var width = -sceneSize * System.Math.Abs(normalisedMouse.X - prevNormalizedMouse.X);
            if (PrevMouseX - x < 0)
            {
                camera.MoveLeft(width);
                MoveLookAtTargetVector(camera.Left, width);
            }
            else
            {
                camera.MoveRight(width);
                MoveLookAtTargetVector(camera.Right, width);
            }

            var height = sceneSize * System.Math.Abs(normalisedMouse.Y - prevNormalizedMouse.Y);
            if (PrevMouseY - y > 0)
            {
                camera.MoveDown(height);
                MoveLookAtTargetVector(camera.Down, height);
            }
            else
            {
                camera.MoveUp(height);
                MoveLookAtTargetVector(camera.Up, height);
            }
        }

        /// <summary>
        /// Rotates LookAtTarget about the pivot, then aims the camera at it without moving the
        /// camera.
        /// </summary>
        protected void RotateLookAtTarget(Vector3 axisOfRotation, double angle)
        {
            LookAtTarget -= Pivot;
            LookAtTarget = LookAtTarget.RotateAroundAxis(axisOfRotation, angle);
            LookAtTarget += Pivot;

            Camera.LookAt(LookAtTarget);
        }

        protected void MoveLookAtTargetVector(Vector3 direction, double delta)
        {
            LookAtTarget = LookAtTarget.TranslateVector(direction, delta);
        }

        /// <summary>
        /// The Pivot setter also puts LookAtTarget on the box centre. For an active controller, the
        /// untouched view is pushed only when the stack is empty, so only the first initialization
        /// saves it. Each run then applies the initial yaw and pitch and pushes the result on top.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            var camera = Camera;
            SceneUpVector = camera.Up;

            Pivot = SceneBoundingBox.Center;

            if (IsActive)
            {
                if (camera.SavedStatesCount == 0)
                {
                    camera.PushState();
                }
                camera.Rotate(Pivot, LookAtTarget, SceneUpVector, SceneContext.InitialCameraYaw,
                    SceneContext.InitialCameraPitch);
                camera.PushState();
            }
        }

        /// <summary>
        /// Does nothing while inactive or before Initialize, though the flag has already changed.
        /// Both branches drop the top initial view, restore the saved view beneath it, then rebuild
        /// and push a new initial view. The flipped branch first swings the camera a quarter turn
        /// about its Right axis through the pivot, makes the opposite of the old Direction the new
        /// Up and the old Up the new Direction, and re-aims before applying yaw and pitch about
        /// that new up.
        /// </summary>
        void OnFlipYZAxesChanged()
        {
            if (IsActive && SceneContext != null)
            {
                var camera = Camera;
                LookAtTarget = Pivot;

                if (!mFlipYZAxes)
                {
                    camera.PopState();
                    camera.RestoreState();

                    SceneUpVector = camera.Up;
                    camera.Rotate(Pivot, LookAtTarget, SceneUpVector, SceneContext.InitialCameraYaw,
                        SceneContext.InitialCameraPitch);
                    camera.PushState();
                }
                else
                {
                    camera.PopState();
                    camera.RestoreState();

                    var oldUpVector = camera.Up;
                    var oldPositionVector = camera.Position;
                    var newPositionVector = oldPositionVector.RotateAroundAxis(camera.Right, Pivot, System.Math.PI / 2.0);

                    camera.Position = newPositionVector;
                    camera.Up = -camera.Direction;
                    camera.Direction = oldUpVector;

                    camera.LookAt(LookAtTarget);

                    SceneUpVector = camera.Up;
                    camera.Rotate(Pivot, LookAtTarget, SceneUpVector, SceneContext.InitialCameraYaw,
                        SceneContext.InitialCameraPitch);

                    camera.PushState();
                }
            }
        }

        protected Vector3 LookAtTarget { get; set; }

        protected override void OnPivotChanged()
        {
            base.OnPivotChanged();

            LookAtTarget = Pivot;
        }

        /// <summary>
        /// Activation resets the camera to the initial view; deactivation leaves the camera as it
        /// is.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            if (IsActive && SceneContext != null)
            {
                ResetCamera();
            }
        }

        /// <summary>
        /// Requires an active controller, no modifier keys, a held button, and a move beyond the
        /// DoubleUtil.AreClose tolerance on at least one axis.
        /// </summary>
        private bool ShouldHandleMouseMove(double x, double y)
        {
            return IsActive && !InputState.HasActiveModifiers && InputState.HasActiveMouseButton
                   && (!sybelio.DoubleUtil.AreClose(x, PrevMouseX) || !sybelio.DoubleUtil.AreClose(y, PrevMouseY));
        }

        bool mIsActive;

        bool mFlipYZAxes;

    }

    abstract class CameraControllerYawPitchBase : CameraControllerBase
    {
        public CameraControllerYawPitchBase(bool isActive) : base(isActive)
        {
        }

        /// <summary>
        /// Converts the pixel delta since the last event into angles with RotationAngle; a 10 pixel
        /// move right in a 900 pixel viewport gives a yaw of about 0.0873 radians.
        /// </summary>
        protected override void OnRotateCamera(double x, double y)
        {
            var deltaMouse = new Vector2D((float)(x - PrevMouseX), (float)(y - PrevMouseY));

            var angleLeftRight = deltaMouse.X * RotationAngle;
            var angleUpDown = deltaMouse.Y * RotationAngle;

            OnAddYawPitchToCamera(angleLeftRight, angleUpDown);
        }

        protected abstract void OnAddYawPitchToCamera(double yaw, double pitch);
    }


    class CameraController3DsMax : CameraControllerYawPitchBase
    {
        public override string DisplayName
        {
            get
            {
                return "3ds Max Orbit";
            }
        }

        public CameraController3DsMax(bool isActive) : base(isActive)
        {
        }

        /// <summary>
        /// Yaw is about the fixed SceneUpVector, so horizontal drags keep turning about the scene
        /// up even after pitching.
        /// </summary>
        protected override void OnAddYawPitchToCamera(double yaw, double pitch)
        {
            var camera = Camera;
            camera.Rotate(Pivot, LookAtTarget, SceneUpVector, yaw, pitch);
        }
    }

    class CameraControllerArcBall : CameraControllerBase
    {
        public override string DisplayName
        {
            get
            {
                return "Arcball Rotation";
            }
        }

        protected CameraControllerArcBall(bool isActive) : base(isActive)
        {
        }

        /// <summary>
        /// Sizes the arcball to the viewport once, at initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (SceneContext != null)
            {
                mArcBall.SetSize(Viewport.Width, Viewport.Height);
            }
        }

        /// <summary>
        /// Flips y so the origin is at the bottom of the viewport, and snapshots the camera so
        /// rotation is measured from this press.
        /// </summary>
        protected override bool OnMouseButtonDown(MouseButton mouseButton, double x, double y)
        {
            base.OnMouseButtonDown(mouseButton, x, y);
            mStart = new Vector3((float)x, Viewport.Height - (float)y, 0);

            mCameraState = Camera.GetCurrentState();
            return true;
        }

        protected override bool OnMouseButtonUp(MouseButton mouseButton, double x, double y)
        {
            mCameraState = null;
            return false;
        }
        
        /// <summary>
        /// Restores the press-time snapshot before each rotation, so the whole drag from mStart to
        /// the current point is applied once rather than added to earlier moves. The arcball
        /// result's Xyz is carried into world space through WorldToCameraMatrix, and its W gives
        /// the angle via Acos.
        /// </summary>
        protected override void OnRotateCamera(double x, double y)
        {
            var camera = Camera;
            camera.SetState(mCameraState);
            mEnd = new Vector3((float)x, Viewport.Height - (float)y, 0);

            var rotation = mArcBall.GetRotation(mStart, mEnd);
            var rotationAxis = camera.WorldToCameraMatrix.TransormDirectionOnly(rotation.Xyz);
            rotationAxis.Normalize();

            var angle = System.Math.Acos(rotation.W);
            camera.Rotate(Pivot, LookAtTarget, rotationAxis, angle);
        }

        readonly Sybelio.OpenGL.ArcBall mArcBall = new Sybelio.OpenGL.ArcBall();
        Vector3 mStart = new Vector3();
        Vector3 mEnd = new Vector3();
        /// <summary>
        /// Non-null only between a button press and its release.
        /// </summary>
        CameraState mCameraState;
    }

    class CameraControllerOrbit : CameraControllerYawPitchBase
    {
        public CameraControllerOrbit(bool isActive) : base(isActive)
        {
        }

        public override string DisplayName
        {
            get
            {
                return "Orbit";
            }
        }

        /// <summary>
        /// Yaw is about the camera's current Up, so the horizontal turn axis tilts with accumulated
        /// pitch, unlike CameraController3DsMax.
        /// </summary>
        protected override void OnAddYawPitchToCamera(double yaw, double pitch)
        {
            var camera = Camera;
            camera.Rotate(Pivot, LookAtTarget, camera.Up, yaw, pitch);
        }
    }

    class EnvironmentController : SceneManipulatorBase
    {
        public EnvironmentController()
        {

        }

        protected override bool OnMouseMove(double x, double y)
        {
            bool retval = false;
            if (ShouldHandleMouseMove())
            {
                // Uses the same 2.5π per viewport width rate as RotationAngle, recomputed on each
                // move from Viewport.Size.Width; only horizontal motion changes
                // EnvironmentRotation.
                float rotationAngle = (float)((System.Math.PI * 2.5) / SceneContext.Viewport.Size.Width);
                float mouseXDelta = (float)(x - PrevMouseX);
                SceneContext.EnvironmentRotation += mouseXDelta * rotationAngle;
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Needs Ctrl and the left button; other modifiers are not checked.
        /// </summary>
        private bool ShouldHandleMouseMove()
        {
            return InputState.IsCtrlActive && InputState.HasActiveMouseButton && InputState.ActiveMouseButton == MouseButton.Left;
        }

    }

    class LightControllerYAxis : SceneManipulatorBase, ILightController
    {
        public LightControllerYAxis()
        {

        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Places the pivot at the scene box centre after the base has stored SceneContext.
            Pivot = SceneContext.SceneBoundingBox.Center;
        }

        protected override bool OnMouseMove(double x, double y)
        {
            bool retval = false;
            if (ShouldHandleMouseMove())
            {
                // The angle is the negated horizontal delta times RotationAngle, so a drag to the
                // right gives a negative angle about Y.
                Light.Rotate(OpenTK.Axis.Y, new Model.ModelsVisualizer.Angle((PrevMouseX - x) * RotationAngle));
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Needs the right button with no modifier keys held.
        /// </summary>
        private bool ShouldHandleMouseMove()
        {
            return InputState.HasActiveMouseButton && InputState.ActiveMouseButton == MouseButton.Right && !InputState.HasActiveModifiers;
        }


    }
}
