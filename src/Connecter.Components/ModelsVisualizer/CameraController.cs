/*
 * Turns mouse input into camera navigation: a middle-button drag pans, a left-button drag rotates
 * around the pivot, and the wheel moves the camera forward or back by a step scaled to the scene
 * bounds. Initialization leaves two camera states on the stack: the untouched view below, and the
 * initial yawed and pitched view on top. Reset restores the top state, while a Y/Z flip change
 * pops back to the base, reapplies the rotation with the new up axis and pushes the result.
 * LookAtTarget follows the pivot and shifts with every pan, and the camera mode and flip setting
 * are read from the rendering settings.
 */
using System;
using System.Windows.Input;
using Assimp;
using OpenTK;
using sybelio;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// A scene manipulator handling to navigate the camera.
    /// </summary>
    /// <seealso cref="Connecter.Components.ModelsVisualizer.SceneManipulatorBase" />
    internal class CameraController : SceneManipulatorBase
    {
        #region Properties

        /// <summary>
        /// Up axis used for MaxOrbit rotation and for reapplying the initial yaw and pitch; it is
        /// taken from the camera at initialization and replaced whenever the Y/Z flip is applied or
        /// cleared.
        /// </summary>
        protected Vector3 SceneUpVector { get; private set; }

        /// <summary>
        /// Point the rotations use as their target; it is reset to the pivot by OnPivotChanged,
        /// ResetCamera and flip changes, and shifted by the same amount as the camera on each pan.
        /// </summary>
        protected Vector3 LookAtTarget { get; set; }

        /// <summary>
        /// Snapshot combining the current camera mode setting with the active camera's state; a new
        /// object is built on every read.
        /// </summary>
        public CameraControllerState State
        {
            get
            {
                return new CameraControllerState(
                                ModelRenderingSettingsParams.CameraMode(RenderingSettings),
                                SceneContext.ActiveCamera.GetCurrentState()
                            );
            }
        }
        #endregion

        #region Methods

        public void ResetCamera()
        {
            if (SceneContext != null)
            {
                // Reset to initial position
                Camera.RestoreAndPopState();
                // Pushing again keeps the initial view saved, so the next reset or flip change
                // still has it to return to.
                Camera.PushState();

                // Drops any pan offset so later rotations orbit toward the pivot again.
                LookAtTarget = Pivot;
            }
        }

        public override void SaveState(SceneNavigationState state)
        {
            state.CameraControllerState = State;
        }

        public override void SetState(SceneNavigationState state)
        {
            // A navigation state without camera data leaves both the camera mode and the camera
            // untouched.
            if (state.CameraControllerState == null)
            {
                return;
            }

            var camState = state.CameraControllerState;

            // If setting the mode raises the ParamValueChanging handler below, that handler resets
            // the camera; applying the saved camera state afterwards keeps the saved view.
            ModelRenderingSettingsParams.SetCameraMode(RenderingSettings, camState.CameraMode);
            SceneContext.ActiveCamera.SetState(camState.CameraState);
        }

        protected override bool OnMouseMove(double x, double y)
        {
            bool result = false;

            if (ShouldHandleMouseMove(x, y))
            {
                // Only the middle and left buttons are handled here, and any other button returns
                // false; the light controller acts on right-button drags.
                if (InputState.ActiveMouseButton == MouseButton.Middle)
                {
                    // Pan
                    PanCamera(x, y);

                    result = true;
                }
                else if (InputState.ActiveMouseButton == MouseButton.Left)
                {
                    // Rotate
                    RotateCamera(x, y);

                    result = true;
                }
            }

            return result;
        }

        protected override bool OnMouseWheel(int delta)
        {
            var sceneBoundingBox = SceneBoundingBox;
            double boundingDepth = Math.Max(sceneBoundingBox.Depth, Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height));
            // The step is the scene's largest extent divided by 360 per wheel unit: an extent of
            // 36 and a delta of 120 give 36 / 360 × 120 = 12.
            double moveDist = ((float)boundingDepth / 360.0f) * Math.Abs(delta);

            // A zero delta falls to the backward branch with a zero distance.
            if (delta > 0)
            {
                Camera.MoveForward(moveDist);
            }
            else
            {
                Camera.MoveBackward(moveDist);
            }

            return true;
        }

        private bool ShouldHandleMouseMove(double x, double y)
        {
            // Moves are ignored while a modifier key is held, when no button is down, or when the
            // position is within DoubleUtil's tolerance of the previous one.
            return !InputState.HasActiveModifiers &&
                   InputState.HasActiveMouseButton &&
                  (!DoubleUtil.AreClose(x, PrevMouseX) || !DoubleUtil.AreClose(y, PrevMouseY));
        }

        private void PanCamera(double x, double y)
        {
            var camera = Camera;

            // Normalized viewport positions make the pan amount depend on the fraction of the view
            // crossed, not on pixel counts.
            var position = Viewport.GetNormalizedPosition(x, y);
            var prevPosition = Viewport.GetNormalizedPosition(PrevMouseX, PrevMouseY);

            double maxDepth = Math.Max(Math.Max(SceneBoundingBox.Width, SceneBoundingBox.Height), SceneBoundingBox.Depth);

            // deltaX is never positive: an extent of 10 with normalized X going from 0.40 to 0.45
            // gives -0.5, and the branch below picks MoveLeft or MoveRight from the drag
            // direction.
            var deltaX = -maxDepth * Math.Abs(position.X - prevPosition.X);

            if (PrevMouseX - x < 0)
            {
                camera.MoveLeft(deltaX);

                // The target is shifted along the same camera axis by the same amount as the
                // camera, so the two move together.
                MoveLookAtTargetVector(camera.Left, deltaX);
            }
            else
            {
                camera.MoveRight(deltaX);

                MoveLookAtTargetVector(camera.Right, deltaX);
            }

            // deltaY is never negative, unlike deltaX; the branch picks MoveDown when Y decreased
            // and MoveUp otherwise, including when Y did not change.
            var deltaY = maxDepth * Math.Abs(position.Y - prevPosition.Y);

            if (PrevMouseY - y > 0)
            {
                camera.MoveDown(deltaY);

                MoveLookAtTargetVector(camera.Down, deltaY);
            }
            else
            {
                camera.MoveUp(deltaY);

                MoveLookAtTargetVector(camera.Up, deltaY);
            }
        }

        private void RotateCamera(double x, double y)
        {
            // Pixel deltas become angles through RotationAngle: horizontal drag gives yaw and
            // vertical drag gives pitch.
            var mouseMoveDelta = new Vector2D((float)(x - PrevMouseX), (float)(y - PrevMouseY));

            var yaw = mouseMoveDelta.X * RotationAngle;
            var pitch = mouseMoveDelta.Y * RotationAngle;

            // MaxOrbit rotates about the stored SceneUpVector; any other mode uses the camera's
            // current Up, which changes as the camera turns.
            if (ModelRenderingSettingsParams.CameraMode(RenderingSettings) == CameraMode.MaxOrbit)
            {
                AddYawPitchToCamera_Max(yaw, pitch);
            }
            else
            {
                AddYawPitchToCamera_Orbit(yaw, pitch);
            }
        }

        private void AddYawPitchToCamera_Orbit(double yaw, double pitch)
        {
            Camera.Rotate(Pivot, LookAtTarget, Camera.Up, yaw, pitch);
        }

        private void AddYawPitchToCamera_Max(double yaw, double pitch)
        {
            Camera.Rotate(Pivot, LookAtTarget, SceneUpVector, yaw, pitch);
        }

        private void RotateLookAtTarget(Vector3 axisOfRotation, double angle)
        {
            // Rotation is about an axis through the pivot: the target is moved so the pivot is at
            // the origin, rotated, then moved back.
            LookAtTarget -= Pivot;
            LookAtTarget = LookAtTarget.RotateAroundAxis(axisOfRotation, angle);
            LookAtTarget += Pivot;

            Camera.LookAt(LookAtTarget);
        }

        private void MoveLookAtTargetVector(Vector3 direction, double delta)
        {
            LookAtTarget = LookAtTarget.TranslateVector(direction, delta);
        }

        private void FlipCameraYZAxes()
        {
            var tempUp = Camera.Up;
            // A quarter turn (π/2) of the camera position about its Right axis through the pivot;
            // the new up is the old direction reversed and the new direction is the old up, so the
            // view turns with the position.
            Camera.Position = Camera.Position.RotateAroundAxis(Camera.Right, Pivot, Math.PI * 0.5);
            Camera.Up = -Camera.Direction;
            Camera.Direction = tempUp;

            Camera.LookAt(LookAtTarget);

            // Later MaxOrbit rotations and the reapplied initial yaw and pitch use the flipped up
            // axis.
            SceneUpVector = Camera.Up;

            Camera.Rotate(
                            Pivot,
                            LookAtTarget,
                            SceneUpVector,
                            SceneContext.InitialCameraYaw,
                            SceneContext.InitialCameraPitch);
        }

        private void HandleFlipYZAxesChange(bool flipYZAxes)
        {
            if (SceneContext != null)
            {
                LookAtTarget = Pivot;

                // Pops the initial view pushed at the end of initialization (or by an earlier flip
                // change), then restores the base state beneath it, so the flip starts from the
                // unrotated camera instead of stacking on an earlier flip.
                Camera.PopState();
                Camera.RestoreState();

                if (flipYZAxes)
                {
                    FlipCameraYZAxes();
                }
                else
                {
                    SceneUpVector = Camera.Up;

                    Camera.Rotate(
                            Pivot,
                            LookAtTarget,
                            SceneUpVector,
                            SceneContext.InitialCameraYaw,
                            SceneContext.InitialCameraPitch);
                }

                // The new initial view is pushed so that ResetCamera returns to it.
                Camera.PushState();
            }
        }
        #endregion

        #region Event Handlers

        protected override void OnInitialized()
        {
            base.OnInitialized();

            SceneUpVector = Camera.Up;
            // Setting Pivot runs OnPivotChanged, which sets LookAtTarget to the box centre before
            // the Rotate call below uses it.
            Pivot = SceneBoundingBox.Center;

            // The unrotated camera is pushed once as the base state; if states already exist, it
            // is not pushed again.
            if (Camera.SavedStatesCount == 0)
            {
                Camera.PushState();
            }

            Camera.FieldOfview = ModelRenderingSettingsParams.CameraFOV(RenderingSettings);

            Camera.Rotate(
                            Pivot,
                            LookAtTarget,
                            SceneUpVector,
                            SceneContext.InitialCameraYaw,
                            SceneContext.InitialCameraPitch);

            // Pushed on top of the base, so ResetCamera restores this view and flip changes can
            // pop it.
            Camera.PushState();
        }

        protected override void OnStarted()
        {
            base.OnStarted();

            // The flip is applied at start rather than at initialization, after both states are on
            // the stack that HandleFlipYZAxesChange pops from.
            if (ModelRenderingSettingsParams.FlipYZAxes(RenderingSettings))
            {
                HandleFlipYZAxesChange(true);
            }
        }

        protected override void OnPivotChanged()
        {
            base.OnPivotChanged();

            LookAtTarget = Pivot;
        }

        protected override void OnRenderingSettingsParamValueChanging(ParamValueChangingEventArgs e)
        {
            if (ModelRenderingSettingsParams.IsFlipYZAxes(e.ParamDescriptor))
            {
                HandleFlipYZAxesChange(e.NewValueAs<bool>());
            }
            else if (ModelRenderingSettingsParams.IsCameraMode(e.ParamDescriptor))
            {
                ResetCamera();
            }

            // A separate check, not an else branch, so the field of view is updated independently
            // of the two cases above.
            if (ModelRenderingSettingsParams.IsCameraFOV(e.ParamDescriptor))
            {
                SceneContext.ActiveCamera.FieldOfview = e.NewValueAs<float>();
            }
        }
        #endregion
    }
}
