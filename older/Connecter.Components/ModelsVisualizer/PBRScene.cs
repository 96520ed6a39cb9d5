/*
 * Builds a sphere, a set of point lights and a camera, all placed relative to the sphere's radius.
 * Create builds the sphere first because Initialize reads Sphere.Radius for both the lights and
 * the camera. The main light sits in front of the sphere on the z axis. Four more lights surround
 * it above, below, left and right. DisableAdditionaLights trims the list down to the main light.
 * Dispose releases only the sphere.
 */
using Connecter.Model;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;

namespace Connecter.Model.ModelsVisualizer
{
    class PBRScene : IDisposable
    {
        public static PBRScene Create(PBRRenderingSettings settings)
        {
            var sphere = new GLSphere(Matrix4.Identity, settings.SphereRadius, settings.SphereSegmentsCount);

            var scene = new PBRScene(sphere);
            scene.Initialize(settings);
            return scene;
        }

        /// <summary>
        /// The main light is added first, then the four additional ones; callers see this list
        /// through Lights.
        /// </summary>
        readonly List<LightGL> mLights = new List<LightGL>();

        public GLSphere Sphere { get; private set; }
        public CameraGL Camera { get; private set; }
        public LightGL MainLight { get; private set; }
        public IReadOnlyList<LightGL> Lights => mLights;

        private PBRScene(GLSphere sphere)
        {
            Sphere = sphere;
            Sphere = sphere;
            Sphere = sphere;
        }

        public void Render()
        {
            Sphere.Render();
        }

        /// <summary>
        /// Rebuilds the list with only MainLight; nothing in this class can add the other four back
        /// afterwards.
        /// </summary>
        public void DisableAdditionaLights()
        {
            mLights.Clear();
            mLights.Add(MainLight);
        }

        void Initialize(PBRRenderingSettings settings)
        {
            InitializeLights(settings);
            InitializeCamera();
        }

        void InitializeCamera()
        {
            // For radius 1024 this gives a far plane of 20480 and a camera at z = 6144.
            Camera = new CameraGL
            {
                ClipPlaneFar = Sphere.Radius * 20,
                Position = new Vector3(0, 0, Sphere.Radius * 6)
            };
        }

        void InitializeLights(PBRRenderingSettings settings)
        {
            var sphereRadius = Sphere.Radius;
            // A grey colour: the single DiffuseLightColor value fills red, green and blue, with
            // alpha 1.
            var lightColor = new Color4(settings.DiffuseLightColor, settings.DiffuseLightColor, settings.DiffuseLightColor, 1.0f);

            InitializeMainLight(sphereRadius, lightColor);
            InitializeAdditionalLights(sphereRadius, lightColor);

        }

        void InitializeMainLight(float sphereRadius, Color4 lightColor)
        {
            // Sits at z = 2r; for radius 512 that is z = 1024.
            MainLight = new LightGL(LightType.Point)
            {
                ColorDiffuse = lightColor,
                AttenuationConstant = GetMainLightAttenuation(Sphere),
                Position = new Vector3(0, 0, sphereRadius + sphereRadius * 1f)
            };
            mLights.Add(MainLight);
        }

        void InitializeAdditionalLights(float sphereRadius, Color4 lightColor)
        {
            var additionalLightsAttenuation = GetAdditionalLightsAttenuation(Sphere);
            // Both values scale with the radius. For radius 512 the four lights sit at ±1024 on x
            // or y and at z = 512.
            var xyzPos = (sphereRadius + sphereRadius * 1f);
            var zPos = sphereRadius;
            mLights.Add(new LightGL(LightType.Point)
            {
                AttenuationConstant = additionalLightsAttenuation,
                Position = new Vector3(0, xyzPos, zPos),
                ColorDiffuse = lightColor
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                AttenuationConstant = additionalLightsAttenuation,
                Position = new Vector3(0, -xyzPos, zPos),
                ColorDiffuse = lightColor
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                AttenuationConstant = additionalLightsAttenuation,
                Position = new Vector3(-xyzPos, 0, zPos),
                ColorDiffuse = lightColor
            });
            mLights.Add(new LightGL(LightType.Point)
            {
                AttenuationConstant = additionalLightsAttenuation,
                Position = new Vector3(xyzPos, 0, zPos),
                ColorDiffuse = lightColor
            });
        }

        /// <summary>
        /// Chooses the attenuation only when the radius exactly equals 4096, 2048, 1024 or 512. Any
        /// other radius gets the same value as 4096.
        /// </summary>
        static float GetMainLightAttenuation(GLSphere sphere)
        {
            if (sphere.Radius == 4096)
            {
                return 0.000002f;
            }

            if (sphere.Radius == 2048)
            {
                return 0.00001f;
            }

            if (sphere.Radius == 1024)
            {
                return 0.00002f;
            }

            if (sphere.Radius == 512)
            {
                return 0.00008f;
            }

            return 0.000002f;
        }

        /// <summary>
        /// Uses the same exact-radius checks. Any other radius gets 0.07, far larger than every
        /// listed value.
        /// </summary>
        static float GetAdditionalLightsAttenuation(GLSphere sphere)
        {
            if (sphere.Radius == 4096)
            {
                return 0.000007f;
            }

            if (sphere.Radius == 2048)
            {
                return 0.00001f;
            }

            if (sphere.Radius == 1024)
            {
                return 0.00007f;
            }

            if (sphere.Radius == 512)
            {
                return 0.0001f;
            }

            return 0.07f;
        }

        #region IDisposable

        /// <summary>
        /// Setting Sphere to null makes a second call do nothing; the lights and camera hold
        /// nothing to release here.
        /// </summary>
        public void Dispose()
        {
            if (Sphere != null)
            {
                Sphere.Dispose();
                Sphere = null;
            }
        }

        #endregion
    }
}
