/*
 * Initial yaw and pitch for scene navigation, with a separate pair used for the shader ball
 * geometry.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal static class CameraSettings
    {
        #region Camera navigation initial configuration
        /// <summary>
        /// Equals -π/3; InitialPitch is π/6, the shader ball yaw π/6 and its pitch π/12.
        /// </summary>
        public const double InitialYaw = -1.0471975511965976;
        public const double InitialPitch = 0.5235987755982988;
        public const double InitialConnecterShaderBallYaw = 0.5235987755982988;
        public const double InitialConnecterShaderBallPitch = 0.2617993877991494;
        #endregion
    }
}
