/*
 * Holds what a scene renderer produces on load: viewport, active camera and light, scene bounds,
 * and the initial camera yaw and pitch, all fixed by the constructor. EnvironmentRotation starts
 * at zero and stays writable.
 */
using Sybelio.OpenGL;
using Connecter.Model;

namespace Connecter.Model.ModelsVisualizer
{
    class SceneContext
    {
        public Viewport Viewport { get; private set; }
        public ICamera ActiveCamera { get; private set; }
        public ILight ActiveLight { get; private set; }
        public AxisAlignedBoundingBox SceneBoundingBox { get; private set; }
        /// <summary>
        /// The only publicly settable property; ModelVisualizer copies it into the rendering
        /// settings before each frame.
        /// </summary>
        public Angle EnvironmentRotation { get; set; }

        public double InitialCameraYaw { get; private set; }
        public double InitialCameraPitch { get; private set; }

        public SceneContext( Viewport viewport, ICamera activeCamera, ILight activeLight, AxisAlignedBoundingBox sceneBoundingBox, double initialYaw, double initialPitch )
        {
            Viewport = viewport;
            ActiveCamera = activeCamera;
            ActiveLight = activeLight;
            SceneBoundingBox = sceneBoundingBox;

            InitialCameraYaw = initialYaw;
            InitialCameraPitch = initialPitch;

            EnvironmentRotation = Angle.Zero;
        }
    }
}
