/*
 * Lets a Ctrl plus left-button drag turn the environment by writing a rotation angle into the
 * shared rendering settings. It also copies that angle into and out of a navigation state for
 * saving and restoring.
 */
using System.Windows.Input;
using Connecter.Input;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    class EnvironmentController : SceneManipulatorBase
    {
        private const float RotationAngleScalar = 7.8539815f;

        public EnvironmentControllerState State
        {
            get
            {
                var rotation = ModelRenderingSettingsParams.EnvironmentRotation(RenderingSettings);
                return new EnvironmentControllerState((float)rotation);            
            }
        }

        public override void SaveState(SceneNavigationState state)
        {
            state.EnvironmentControllerState = State;
        }

        public override void SetState(SceneNavigationState state)
        {
            // A state saved without this controller's part leaves the current rotation unchanged.
            if (state.EnvironmentControllerState == null)
                return;
            var s = state.EnvironmentControllerState;
            ModelRenderingSettingsParams.SetEnvironmentRotation(RenderingSettings, (Angle)s.EnvironmentRotation);
        }

        /// <summary>
        /// The speed divides RotationAngleScalar by the viewport width, so a drag across the full
        /// width adds that constant; with width 800, a 100-pixel drag adds 100 × 7.8539815 / 800 ≈
        /// 0.98. The sum passes through Clip before it is stored. The move counts as handled only
        /// when the modifier and button check passes.
        /// </summary>
        protected override bool OnMouseMove(double x, double y)
        {
            bool handled = false;
            if (ShouldHandleMouseMove()) 
            {
                var rotationSpeed = (float)(RotationAngleScalar / SceneContext.Viewport.Size.Width);
                var deltaX = (float)(x - PrevMouseX);
                ModelRenderingSettingsParams.SetEnvironmentRotation(
                    RenderingSettings,
                    ((Angle)((float)ModelRenderingSettingsParams.EnvironmentRotation(RenderingSettings) + deltaX * rotationSpeed)).Clip());
                handled = true;
            }
            return handled;
        }
          
        private bool ShouldHandleMouseMove()
        {
            return InputState.IsCtrlActive && InputState.HasActiveMouseButton && InputState.ActiveMouseButton == MouseButton.Left;
        }
    }
}
