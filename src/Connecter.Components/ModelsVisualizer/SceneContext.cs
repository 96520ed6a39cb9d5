/*
 * Bundles a model view's camera, light, scene bounding box and starting yaw and pitch into one
 * object whose properties are set only in its constructor. To change the camera, WithCamera builds
 * a new context and leaves this one unaltered.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using Connecter.Components;
    using sybelio.ComponentModel;
    using Sybelio.Graphics;

    internal class SceneContext : NotifyingPropertyChangeObject
    {
        /// <summary>
        /// Not stored: each read goes through ActiveCamera, so it follows the held camera and
        /// throws if that camera is null.
        /// </summary>
        public Viewport Viewport
        {
            get
            {
                return ActiveCamera.Viewport;
            }
        }

        public ICamera ActiveCamera
        {
            get;
            private set;
        }

        public ILight ActiveLight
        {
            get;
            private set;
        }

        public AxisAlignedBoundingBox SceneBoundingBox
        {
            get;
            private set;
        }

        public double InitialCameraYaw
        {
            get;
            private set;
        }

        public double InitialCameraPitch
        {
            get;
            private set;
        }

        public SceneContext(ICamera activeCamera, ILight activeLight, AxisAlignedBoundingBox sceneBoundingBox, double initialYaw = 0, double initialPitch = 0)
        {
            ActiveCamera = activeCamera;
            ActiveLight = activeLight;
            SceneBoundingBox = sceneBoundingBox;
            InitialCameraYaw = initialYaw;
            InitialCameraPitch = initialPitch;
        }

        /// <summary>
        /// Copies the light, box and both initial angles unchanged.
        /// </summary>
        public SceneContext WithCamera(ICamera camera)
        {
            return new SceneContext(camera, ActiveLight, SceneBoundingBox, InitialCameraYaw, InitialCameraPitch);
        }
    }
}
