/*
 * Holds a sphere, a camera that frames it and a set of point lights, all positioned from the
 * sphere radius. Create constructs the scene and then initializes the lights before the camera.
 * After initialization the light list holds the main light followed by four additional lights.
 * DisableAdditionaLights cuts the list back to the main light only. Render draws just the sphere's
 * vertex buffer, and Dispose releases only the sphere.
 */
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using Sybelio.Graphics;
using Sybelio.OpenGL.Shapes;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRScene : IDisposable
    {
        /// <summary>
        /// The constructor is private, so this factory is the only way to obtain a scene whose
        /// camera and lights are already set.
        /// </summary>
        public static PBRScene Create(GLSphere sphere, PBRSceneSettings settings, Viewport viewport)
        {
            PBRScene scene = new PBRScene(sphere);
            scene.Initialize(settings, viewport);
            return scene;
        }

        public GLSphere Sphere { get; private set; }
        public CameraGL Camera { get; private set; }
        public LightGL MainLight { get; private set; }
        public IReadOnlyList<LightGL> Lights 
        {
            get { return mLights; }
        }

        /// <summary>
        /// Index 0 holds MainLight both after initialization and after DisableAdditionaLights.
        /// </summary>
        private readonly List<LightGL> mLights = new List<LightGL>();

        private PBRScene(GLSphere sphere)
        {
            Sphere = sphere;
            Sphere = sphere;
            Sphere = sphere;
        }

        public void Render()
        {
            Sphere.VertexBuffer.Render();
        }

        public void DisableAdditionaLights()
        {
            mLights.Clear();
            mLights.Add(MainLight);
        }

        private void Initialize(PBRSceneSettings settings, Viewport viewport)
        {
            InitializeLights(settings);
            InitializeCamera(settings, viewport);
        }

        private void InitializeCamera(PBRSceneSettings settings, Viewport viewport)
        {
            // With a radius of 512, the camera sits at (0, 0, 3072) and its far plane is at 10240,
            // so the whole sphere fits well inside the view volume.
            Camera = new CameraGL(viewport)
            {
                ClipPlaneFar = Sphere.Radius * 20,
                Position = new Vector3(0, 0, Sphere.Radius * 6),
                FieldOfview = settings.CameraFOV,
            };
        }

        private void InitializeLights(PBRSceneSettings settings)
        {
            float sphereRadius = Sphere.Radius;
            // A single value fills all three channels, so every light is grey with full alpha.
            var lightColor = new Color4(settings.DiffuseLightColor,
                                        settings.DiffuseLightColor,
                                        settings.DiffuseLightColor, 1f);
            InitializeMainLight(sphereRadius, lightColor);
            InitializeAdditionalLights(sphereRadius, lightColor);
        }

        private void InitializeMainLight(float sphereRadius, Color4 lightColor)
        {
            // The light sits at z = 2r; for example, a radius of 512 puts it at (0, 0, 1024).
            MainLight = new LightGL(LightType.Point)
            {
                ColorDiffuse = lightColor,
                Attenuation = GetMainLightAttenuation(Sphere),
                Position = new OpenTK.Vector3(0, 0, sphereRadius + sphereRadius * 1.0f)
            };
            mLights.Add(MainLight);
        }

        private void InitializeAdditionalLights(float sphereRadius, Color4 lightColor)
        {
            // The four lights sit 2r away along +Y, -Y, -X and +X and are raised by r on Z. For r
            // = 1024 this gives positions such as (0, 2048, 1024) and (2048, 0, 1024).
            float lightFallofDistance = GetAdditionalLightsAttenuation(Sphere);
            float lightCenterPosition = sphereRadius + sphereRadius * 1.0f;
            float lightVerticalPosition = sphereRadius;
            mLights.Add(new LightGL(LightType.Point)
            {
                Attenuation = lightFallofDistance,
                Position = new OpenTK.Vector3(0, lightCenterPosition, lightVerticalPosition),
                ColorDiffuse = lightColor,
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                Attenuation = lightFallofDistance,
                Position = new OpenTK.Vector3(0, -lightCenterPosition, lightVerticalPosition),
                ColorDiffuse = lightColor
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                Attenuation = lightFallofDistance,
                Position = new OpenTK.Vector3(-lightCenterPosition, 0, lightVerticalPosition),
                ColorDiffuse = lightColor
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                Attenuation = lightFallofDistance,
                Position = new OpenTK.Vector3(lightCenterPosition, 0, lightVerticalPosition),
                ColorDiffuse = lightColor
            });
        }

        /// <summary>
        /// The radius is compared exactly, so only 4096, 2048, 1024 and 512 get tuned values. Any
        /// other radius falls back to 0.000002f, the same value as 4096.
        /// </summary>
        private static float GetMainLightAttenuation(GLSphere sphere)
        {
            if (sphere.Radius == 4096)
                return 0.000002f;
            else if (sphere.Radius == 2048)
                return 0.00001f;
            else if (sphere.Radius == 1024)
                return 0.00002f;
            else if (sphere.Radius == 512)
                return 0.00008f;
            return 0.000002f;
        }

        /// <summary>
        /// As above, only the four exact radii are tuned; any other radius gets 0.07f.
        /// </summary>
        private static float GetAdditionalLightsAttenuation(GLSphere sphere)
        {
            if (sphere.Radius == 4096)
                return 0.000007f;
            else if (sphere.Radius == 2048)
                return 0.00001f;
            else if (sphere.Radius == 1024)
                return 0.00007f;
            else if (sphere.Radius == 512)
                return 0.0001f;
            return 0.07f;
        }
        
        /// <summary>
        /// Only the sphere is released. It is then nulled, so a second call does nothing, and the
        /// camera and lights are not disposed.
        /// </summary>
        public void Dispose()
        {
            if (Sphere != null)
            {
                Sphere.Dispose();
                Sphere = null;
            }
        }
    }
}
