/*
 * Turns mouse input into camera moves around a pivot at the scene's bounding-box centre: a
 * middle-button drag pans, a left-button drag orbits, and the wheel moves the camera forward or
 * back. Drags pass through ShouldHandleMouseMove and then go to PanCamera or RotateCamera, and the
 * rotation branch depends on the display name of the active camera mode. Panning, rotation and the
 * axis flip all share LookAtTarget and SceneUpVector. OnInitialized, ResetCamera and
 * OnFlipYZAxesChanged each end by pushing a camera state, and the next reset or flip goes back to
 * that state.
 */
using Connecter.Components.ModelsVisualizer;
using sybelio;
using Sybelio.Graphics;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
    internal class CameraController : SceneManipulatorBase
    {
        #region Fields

        /// <summary>
        /// The two modes built in the constructor; Activate leaves exactly one active, which
        /// ActiveMode relies on.
        /// </summary>
        private readonly CameraMode[] mSupportedModes;

        private bool mFlipYZAxes;

        #endregion

        #region Properties

        /// <summary>
        /// Fixed up axis for the 3ds Max style orbit, taken from the camera in OnInitialized and
        /// taken again after each axis change.
        /// </summary>
        protected Vector3 SceneUpVector
        {
            get;
            private set;
        }

        protected Vector3 LookAtTarget
        {
            get;
            set;
        }

        private ICameraMode ActiveMode
        {
            // First throws InvalidOperationException when no mode is active.
            get { return mSupportedModes.First(m => m.IsActive); }
        }

        public bool FlipYZAxes
        {
            get { return mFlipYZAxes; }
            set
            {
                // Returning early keeps an unchanged value from restoring the camera and
                // reapplying the initial yaw and pitch.
                if (mFlipYZAxes == value)
                {
                    return;
                }

                mFlipYZAxes = value;
                OnFlipYZAxesChanged();
            }
        }

        public IEnumerable<ICameraMode> CameraModes
        {
            get { return mSupportedModes; }
        }

        #endregion

        #region Constructors

        public CameraController()
        {
            // The first mode starts active, and its name must match the string RotateCamera
            // compares against, or every drag takes the plain orbit branch.
            mSupportedModes = new CameraMode[]
            {
                new CameraMode("3ds Max Orbit", isActive:true),
                new CameraMode("Orbit", isActive:false)
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The mode must be one of CameraModes: any other ICameraMode type fails the cast, and a
        /// CameraMode not in the list leaves none active. All modes are cleared first so only the
        /// given one stays active, and then the camera is reset.
        /// </summary>
        public void Activate(ICameraMode mode)
        {
            foreach (CameraMode m in mSupportedModes)
            {
                m.IsActive = false;
            }

            ((CameraMode)mode).IsActive = true;

            ResetCamera();
        }

        public void ResetCamera()
        {
            // Before Initialize there is no camera, so nothing happens.
            if (SceneContext != null)
            {
                // Goes back to the state pushed last by OnInitialized or OnFlipYZAxesChanged and
                // pushes it again, so a later reset can return to the same view.
                Camera.RestoreAndPopState();
                Camera.PushState();

                // Panning moves LookAtTarget away from the pivot, so it is set back to the pivot
                // to match the restored view.
                LookAtTarget = Pivot;
            }
        }

        #endregion

        #region Overrides

        protected override bool OnMouseMove(double x, double y)
        {
            bool viewChanged = false;
            if (ShouldHandleMouseMove(x, y))
            {
                MouseButton? mouseButton = InputState.ActiveMouseButton;
                // A middle drag pans and a left drag rotates; any other button leaves the view
                // unchanged and returns false.
                if (mouseButton == MouseButton.Middle && mouseButton.HasValue)
                {
                    PanCamera(x, y);
                    viewChanged = true;
                }
                else if (mouseButton == MouseButton.Left && mouseButton.HasValue)
                {
                    RotateCamera(x, y);
                    viewChanged = true;
                }
            }

            return viewChanged;
        }

        protected override bool OnMouseWheel(int delta)
        {
            // The step grows with the largest box dimension and the wheel delta. For a 10 x 20 x 5
            // box and a delta of 120 it is 20 / 360 * 120, about 6.67. A delta of zero takes the
            // backward branch with a step of zero.
            double panSpeed = Math.Max(SceneBoundingBox.Depth, 
                Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height)) / 360f * Math.Abs(delta);

            if (delta > 0)
            {
                Camera.MoveForward(panSpeed);
            }
            else
            {
                Camera.MoveBackward(panSpeed);
            }

            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Drags made with modifier keys are ignored, and so are moves that stay within
        /// DoubleUtil's tolerance of the previous position.
        /// </summary>
        private bool ShouldHandleMouseMove(double x, double y)
        {
            return
                !InputState.HasActiveModifiers &&
                InputState.HasActiveMouseButton &&
                (!DoubleUtil.AreClose(x, PrevMouseX) || !DoubleUtil.AreClose(y, PrevMouseY));
        }

        private void PanCamera(double x, double y)
        {
            ICamera camera = Camera;
            Vector2 viewportPosition = Viewport.GetNormalizedPosition(x, y);
            Vector2 prevViewportPosition = Viewport.GetNormalizedPosition(PrevMouseX, PrevMouseY);
            double maxBBoxDimension, xDelta, yDelta;
            // The pan distance is the normalized viewport movement times the largest scene
            // dimension, so the same drag pans further in a larger scene.
            maxBBoxDimension = Math.Max(Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height), 
                SceneBoundingBox.Depth);

            // With a largest dimension of 10 and a normalized X change of 0.1, xDelta is -1. The
            // branch is chosen by the sign of the raw pixel change, not by xDelta.
            xDelta = -maxBBoxDimension * Math.Abs(viewportPosition.X - prevViewportPosition.X);
            if (PrevMouseX - x < 0)
            {
                camera.MoveLeft(xDelta);
                // The target moves the same amount along the same axis as the camera, which keeps
                // the viewing direction while panning.
                MoveLookAtTargetVector(camera.Left, xDelta);
            }
            else
            {
                camera.MoveRight(xDelta);
                MoveLookAtTargetVector(camera.Right, xDelta);
            }

            yDelta = maxBBoxDimension * Math.Abs(viewportPosition.Y - prevViewportPosition.Y);
            if (PrevMouseY - y > 0)
            {
                camera.MoveDown(yDelta);
                MoveLookAtTargetVector(camera.Down, yDelta);
            }
            else
            {
                camera.MoveUp(yDelta);
                MoveLookAtTargetVector(camera.Up, yDelta);
            }
        }

        private void RotateCamera(double x, double y)
        {
            // Yaw comes from the horizontal pixel change and pitch from the vertical one, each
            // multiplied by RotationAngle. A 100-pixel horizontal drag in an 800-pixel-wide
            // viewport gives 100 * 2.5 * pi / 800, about 0.98 radians.
            var Delta = new Assimp.Vector2D((float)((x) - PrevMouseX), (float)((y) - PrevMouseY));
            double yaw = Delta.X * RotationAngle;
            double pitch = Delta.Y * RotationAngle;

            // Renaming the mode in the constructor changes which rotation runs here.
            if (ActiveMode.DisplayName == "3ds Max Orbit")
            {
                AddYawPitchToCamera_Max(yaw, pitch);
            }
            else
            {
                AddYawPitchToCamera_Orbit(yaw, pitch);
            }
        }

        /// <summary>
        /// Uses the camera's current up vector, so the axis follows the camera as it tilts.
        /// </summary>
        private void AddYawPitchToCamera_Orbit(double yaw, double pitch)
        {
            Camera.Rotate(Pivot, LookAtTarget, Camera.Up, yaw, pitch);
        }

        /// <summary>
        /// Uses the stored SceneUpVector, so yaw always turns around one scene axis.
        /// </summary>
        private void AddYawPitchToCamera_Max(double yaw, double pitch)
        {
            Camera.Rotate(Pivot, LookAtTarget, SceneUpVector, yaw, pitch);
        }

        private void RotateLookAtTarget(Vector3 axisOfRotation, double angle)
        {
            // Shifting to pivot-relative space before the rotation and back after it makes the
            // target turn around the pivot rather than the origin.
            LookAtTarget -= Pivot;
            LookAtTarget = LookAtTarget.RotateAroundAxis(axisOfRotation, angle);
            LookAtTarget += Pivot;

            Camera.LookAt(LookAtTarget);
        }

        private void MoveLookAtTargetVector(Vector3 direction, double delta)
        {
            LookAtTarget = LookAtTarget.TranslateVector(direction, delta);
        }

        #endregion

        #region Overrides

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Taken before the initial rotation, so this is the camera's original up axis.
            SceneUpVector = Camera.Up;

            // Setting Pivot runs OnPivotChanged, which sets LookAtTarget to the pivot before the
            // rotation below uses it.
            Pivot = SceneBoundingBox.Center;

            // A baseline state is pushed only when none is saved yet.
            if (Camera.SavedStatesCount == 0)
            {
                Camera.PushState();
            }

            Camera.Rotate(Pivot, LookAtTarget, SceneUpVector, 
                SceneContext.InitialCameraYaw, SceneContext.InitialCameraPitch);

            // ResetCamera returns to this state, the one taken after the initial yaw and pitch.
            Camera.PushState();
        }

        protected override void OnPivotChanged()
        {
            base.OnPivotChanged();

            LookAtTarget = Pivot;
        }

        private void OnFlipYZAxesChanged()
        {
            // Before Initialize the flag is only stored, and OnInitialized does not read it.
            if (SceneContext != null)
            {
                LookAtTarget = Pivot;

                // Drops the state that holds the initial rotation and restores the one below it,
                // so the flip or re-rotation starts from the unrotated camera.
                Camera.PopState();
                Camera.RestoreState();

                if (FlipYZAxes)
                {
                    FlipCameraYZAxes();
                }
                else
                {
                    SceneUpVector = Camera.Up;

                    Camera.Rotate(Pivot, LookAtTarget, SceneUpVector, 
                        SceneContext.InitialCameraYaw, SceneContext.InitialCameraPitch);
                }
     
                Camera.PushState();
            }
        }

        private void FlipCameraYZAxes()
        {
            Vector3 prevUp = Camera.Up;
            // A quarter turn around the camera's right axis through the pivot, followed by
            // swapping the up and direction vectors below, exchanges the roles of the Y and Z axes
            // in the view.
            Camera.Position = Camera.Position.RotateAroundAxis(Camera.Right, Pivot, Math.PI / 2);
            Camera.Up = -Camera.Direction;

            Camera.Direction = prevUp;
            Camera.LookAt(LookAtTarget);

            // Taking the up axis again here makes the 3ds Max style orbit turn around the flipped
            // axis.
            SceneUpVector = Camera.Up;

            Camera.Rotate(Pivot, LookAtTarget, SceneUpVector, 
                SceneContext.InitialCameraYaw, SceneContext.InitialCameraPitch);
        }

        #endregion
    }
}
