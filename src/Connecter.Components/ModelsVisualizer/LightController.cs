/*
 * Rotates the scene light about the Y axis on right-button drags and writes the result into the
 * light's local-to-world matrix. When the light is locked to the camera, that matrix is multiplied
 * by the camera's matrix. The accumulated rotation lives in one matrix that is saved and restored
 * with the light's state. A subscription to the camera's TransformChanged, made in OnStarted and
 * removed in Dispose, keeps a locked light following the camera. Ambient color and intensity
 * follow rendering-setting changes.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// A scene manipulator handling to navigate the light.
    /// </summary>
    /// <seealso cref="Connecter.Components.ModelsVisualizer.SceneManipulatorBase" />
    internal class LightController : SceneManipulatorBase
    {
        #region Fields

        /// <summary>
        /// Accumulated drag rotation, starting from identity; each drag step multiplies a further Y
        /// rotation onto it.
        /// </summary>
        private Matrix4 mLightRotationMatrix = Matrix4.Identity;
        #endregion

        #region Methods

        public LightControllerState State
        {
            get
            {
                return new LightControllerState(
                                SceneContext.ActiveLight.GetState(),
                                mLightRotationMatrix.ToDTO()
                            );
            }
        }

        public override void SaveState(SceneNavigationState state)
        {
            state.LightControllerState = State;
        }

        public override void SetState(SceneNavigationState state)
        {
            if (state.LightControllerState == null)
            {
                return;
            }

            var lightState = state.LightControllerState;

            // Restores the accumulated rotation so later drags continue from the saved
            // orientation.
            mLightRotationMatrix = lightState.LightRotationMatrix.ToMatrix4();
            SceneContext.ActiveLight.SetState(lightState.LightState);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            Pivot = SceneContext.SceneBoundingBox.Center;

            // Intensity is taken from the settings only when they hold a value; otherwise the
            // light keeps its current intensity.
            if (ModelRenderingSettingsParams.HasLightIntensity(RenderingSettings))
            {
                SceneContext.ActiveLight.Intensity = ModelRenderingSettingsParams.LightIntensity(RenderingSettings);
            }
        }

        protected override void OnStarted()
        {
            base.OnStarted();

            UpdateLightLocalToWorldMatrix();

            Camera.TransformChanged += OnActiveCameraTransformChangedEventHandler;
        }

        protected override bool OnMouseMove(double x, double y)
        {
            bool result = false;

            if (ShouldHandleMouseMove())
            {
                // Only horizontal movement counts: with a 900-pixel viewport, a 90-pixel drag
                // gives 90 × 2.5π / 900 = π/4, a 45° turn.
                mLightRotationMatrix *= Matrix4.CreateRotationY((float)((x - PrevMouseX) * RotationAngle));
                UpdateLightLocalToWorldMatrix();

                result = true;
            }

            return result;
        }

        protected override void OnRenderingSettingsParamValueChanging(ParamValueChangingEventArgs e)
        {
            if (ModelRenderingSettingsParams.IsAmbientColor(e.ParamDescriptor))
            {
                SceneContext.ActiveLight.ColorAmbient = e.NewValueAs<System.Windows.Media.Color>().ToOpenTKColor();
            }
            else if (ModelRenderingSettingsParams.IsLightIntensity(e.ParamDescriptor))
            {
                SceneContext.ActiveLight.Intensity = e.NewValueAs<float>();
            }
        }

        private void UpdateLightLocalToWorldMatrix()
        {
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
            // Unlike the camera controller, this does not check that the pointer actually moved; a
            // zero delta multiplies in an identity rotation.
            return InputState.HasActiveMouseButton &&
                   InputState.ActiveMouseButton == MouseButton.Right &&
                  !InputState.HasActiveModifiers;
        }
        #endregion

        #region EventHandlers

        private void OnActiveCameraTransformChangedEventHandler(object sender, EventArgs e)
        {
            UpdateLightLocalToWorldMatrix();
        }

        protected override void Dispose(bool disposing)
        {
            if (Camera != null)
            {
                Camera.TransformChanged -= OnActiveCameraTransformChangedEventHandler;
            }
        }
        #endregion
    }
}
