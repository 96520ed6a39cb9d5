/*
 * Builds a scene with one shape (a sphere or a cube), one camera and five point lights, all placed
 * by a radius from the settings. Create wraps the shape in a PBRSceneGLShapeNode, which becomes
 * the only root node, then sets up the lights before the camera. The main light sits on +Z in
 * front of the shape and four more surround it. ChangeMainLight and DisableAdditionaLights edit
 * the light list, and MainLight stays in it.
 */
using Connecter.Components;
using Sybelio.Graphics;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBRScene : IScene
    {
        /// <summary>
        /// Both factories take the radius from settings.SphereRadius; the bounding box comes from
        /// the shape itself.
        /// </summary>
        public static PBRScene Create(GLSphere sphere, PBRSceneSettings settings, Viewport viewport)
        {
            var scene = new PBRScene(sphere, sphere.ComputeBoundingBox());
            scene.Initialize(settings, viewport, settings.SphereRadius);            
            return scene;
        }

        public static PBRScene Create(GLCube cube, PBRSceneSettings settings, Viewport viewport)
        {
            var scene = new PBRScene(cube, cube.ComputeBoundingBox());
            scene.Initialize(settings, viewport, settings.SphereRadius);            
            return scene;
        }

        private readonly List<ILight> mLights = new List<ILight>();
        public string Name { get; set; }
        public ICamera Camera { get; set; }
        public ILight MainLight { get; private set; }
        public IReadOnlyList<ILight> Lights => mLights;
        public AxisAlignedBoundingBox BoundingBox { get; private set; }
        public PBRSceneGLShapeNode ShapeNode { get; private set; }
        public IEnumerable<ISceneNode> RootNodes { get; private set; }

        private PBRScene(GLShapeBase sphere, AxisAlignedBoundingBox boundingBox)
        {
            BoundingBox = boundingBox;
            ShapeNode = new PBRSceneGLShapeNode(sphere);
            RootNodes = new[] { ShapeNode };
        }

        public void ChangeMainLight(ILight light)
        {
            // The new main light is appended at the end, so the list order changes but the count
            // does not.
            mLights.Remove(MainLight);
            MainLight = light;
            mLights.Add(MainLight);
        }

        public void DisableAdditionaLights()
        {
            // Keeps only the main light.
            mLights.Clear();
            mLights.Add(MainLight);
        }

        private void Initialize(PBRSceneSettings settings, Viewport viewport, float radius)
        {
            InitializeLights(settings, radius);
            InitializeCamera(settings, viewport, radius);
        }

        private void InitializeCamera(PBRSceneSettings settings, Viewport viewport, float radius)
        {
            // Example: radius 1 gives a far clip plane of 20 and a camera at z = 6, beyond the
            // main light at z = 2.
            Camera = new CameraGL(viewport)
            {
                ClipPlaneFar = radius * 20,
                Position = new Vector3(0, 0, radius * 6),
                FieldOfview = settings.CameraFOV
            };
        }

        private void InitializeLights(PBRSceneSettings settings, float radius)
        {
            var lightColor = new Color4(settings.DiffuseLightColor, settings.DiffuseLightColor, settings.DiffuseLightColor, 1);

            InitializeMainLight(radius, lightColor);
            InitializeAdditionalLights(radius, lightColor);
        }

        private void InitializeMainLight(float radius, Color4 lightColor)
        {
            // The position works out to 2*radius on Z; intensity is set only on this light.
            MainLight = new LightGL(LightType.Point)
            {
                ColorDiffuse = lightColor,
                Attenuation = 1,
                Intensity = 10,
                Position = new Vector3(0, 0, radius + radius * 1f)
            };
            mLights.Add(MainLight);
        }

        private void InitializeAdditionalLights(float radius, Color4 lightColor)
        {
            // Uses the same attenuation for all four extra lights.
            float additionalLightsAttenuation = GetAdditionalLightsAttenuation(radius);
            // Example: r = 1 puts the lights at (0,2,1), (0,-2,1), (-2,0,1) and (2,0,1), each 2r
            // off-axis and moved forward to z = r.
            float positionX = radius + radius * 1f;
            float positionZ = radius;
            mLights.Add(new LightGL(LightType.Point) { Attenuation = additionalLightsAttenuation, Position = new Vector3(0, positionX, positionZ), ColorDiffuse = lightColor });
            mLights.Add(new LightGL(LightType.Point) { Attenuation = additionalLightsAttenuation, Position = new Vector3(0, -positionX, positionZ), ColorDiffuse = lightColor });
            mLights.Add(new LightGL(LightType.Point) { Attenuation = additionalLightsAttenuation, Position = new Vector3(-positionX, 0, positionZ), ColorDiffuse = lightColor });
            mLights.Add(new LightGL(LightType.Point) { Attenuation = additionalLightsAttenuation, Position = new Vector3(positionX, 0, positionZ), ColorDiffuse = lightColor });
        }

        private static float GetAdditionalLightsAttenuation(float radius)
        {
            // The comparisons are exact, so only radii of exactly 4096, 2048, 1024 or 512 get
            // their listed value. Any other radius, such as 1000, falls through to 0.07.
            if (radius == 4096)
            {
                return 0.000007f;
            }

            if (radius == 2048)
            {
                return 0.00001f;
            }

            if (radius == 1024)
            {
                return 0.00007f;
            }

            if (radius == 512)
            {
                return 0.0001f;
            }

            return 0.07f;
        }

        public void Dispose()
        {
            // Only root nodes are disposed, which frees the shape; lights and camera are left
            // alone.
            foreach (var rootNode in RootNodes)
            {
                rootNode.Dispose();
            }
        }
    }
}
