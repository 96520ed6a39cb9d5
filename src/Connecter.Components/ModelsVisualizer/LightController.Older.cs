/*
 * Turns the light with right-button drags and keeps its transform in step with the camera when the
 * light is locked to it. Each horizontal drag adds a Y rotation to an accumulated matrix, and
 * UpdateLightLocalToWorldMatrix applies that matrix either alone or combined with the camera's
 * matrix.
 */
using OpenTK;
using System;
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
    internal class LightController : SceneManipulatorBase
    {
        #region Fields

        /// <summary>
        /// Collects all drag rotations so far, starting from no rotation.
        /// </summary>
        private Matrix4 mLightRotationMatrix = Matrix4.Identity;

        #endregion

        #region Overrides

        protected override void OnInitialized()
        {
            base.OnInitialized();

            Pivot = SceneContext.SceneBoundingBox.Center;
        }

        protected override void OnStarted()
        {
            base.OnStarted();

            UpdateLightLocalToWorldMatrix();

            // Subscribing after the first update means that when the light is locked, each later
            // camera change reapplies the accumulated rotation.
            Camera.TransformChanged += OnActiveCameraTransformChangedEventHandler;
        }

        protected override bool OnMouseMove(double x, double y)
        {
            bool viewChanged = false;
            if (ShouldHandleMouseMove())
            {
                // Only the horizontal pixel change is used. A zero change multiplies by an
                // identity rotation but still reports a changed view.
                mLightRotationMatrix *= Matrix4.CreateRotationY((float)((x - PrevMouseX) * RotationAngle));

                UpdateLightLocalToWorldMatrix();

                viewChanged = true;
            }

            return viewChanged;
        }

        private void OnActiveCameraTransformChangedEventHandler(object sender, EventArgs e)
        {
            UpdateLightLocalToWorldMatrix();
        }

        #endregion

        #region Private methods

        private void UpdateLightLocalToWorldMatrix()
        {
            // A locked light combines the camera's matrix with the user rotation. An unlocked
            // light uses the user rotation alone, so camera moves do not affect it.
            if (Light.IsLockedToCamera)
            {
                Light.LocalToWorldMatrix = Camera.LocalToWorldMatrix * mLightRotationMatrix;
            }
            else
            {
                Light.LocalToWorldMatrix = mLightRotationMatrix;
            }
        }

        private bool ShouldHandleMouseMove()
        {
            return
                InputState.HasActiveMouseButton && 
                InputState.ActiveMouseButton == MouseButton.Right && 
                !InputState.HasActiveModifiers;
        }

        #endregion
    }
}
