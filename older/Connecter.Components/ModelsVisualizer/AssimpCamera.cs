/*
 * Holds the starting yaw and pitch constants and declares the camera-controller contract. That
 * contract joins scene input handling with an axis-flip switch, activation and reset.
 */
using Connecter.Model;
using OpenTK;

namespace Connecter.Model.ModelsVisualizer
{
    static class AssimpCameraSettings
    {
        public const double InitialYaw = -1.0471975511965976; 
        public const double InitialPitch = 0.5235987755982988;
    }
    
    interface ICameraController : ISceneManipulator, ICameraControllerInfo
    {
        bool FlipYZAxes
        {
            get; 
            set;
        }

        void Activate();
        void Deactivate();
        void ResetCamera();
    }
}
