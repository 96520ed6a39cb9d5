/*
 * Bundles the active camera, active light, scene bounds and starting camera yaw and pitch that the
 * scene manipulators share. The viewport is read from the camera rather than stored.
 */
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
	internal class SceneContext
	{
		/// <summary>
		/// Evaluated on each read, so it always reflects ActiveCamera and holds no copy of its own.
		/// </summary>
		public Viewport Viewport => this.ActiveCamera.Viewport;
		public ICamera ActiveCamera { get; private set; }
		public ILight ActiveLight { get; private set; }

		public AxisAlignedBoundingBox SceneBoundingBox { get; private set; }

		public Angle EnvironmentRotation { get; set; }

		public double InitialCameraYaw { get; private set; }
		public double InitialCameraPitch { get; private set; }

		public SceneContext (ICamera activeCamera, ILight activeLight, AxisAlignedBoundingBox sceneBoundingBox, double initialYaw, double initialPitch)
		{
			this.ActiveCamera = activeCamera;
			this.ActiveLight = activeLight;
			this.SceneBoundingBox = sceneBoundingBox;

			this.InitialCameraYaw = initialYaw;
			this.InitialCameraPitch = initialPitch;

			this.EnvironmentRotation = Angle.Zero;
		}

		/// <summary>
		/// Returns a new context that keeps the light, bounds and initial angles.
		/// EnvironmentRotation is not copied, so it starts again at Angle.Zero.
		/// </summary>
		public SceneContext WithCamera (ICamera camera)
		{
			return new SceneContext(camera, this.ActiveLight, this.SceneBoundingBox, this.InitialCameraYaw, this.InitialCameraPitch);
		}
	}
}
