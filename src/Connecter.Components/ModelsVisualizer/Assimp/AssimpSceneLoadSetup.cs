/*
 * Holds per-format settings for importing a scene with Assimp and framing it on screen. A subclass
 * answers IsSetupFor for a file extension. It then supplies the post-processing flags and importer
 * properties for the import, a ProcessScene hook that may change the imported scene, and a camera
 * and light built from the scene's bounding box. The base camera and light both take their
 * placement from GetCameraPosition, so subclasses that move the camera start from that same point.
 * DefaultAssimpSceneLoadSetup accepts every extension; each of the others matches one format.
 */
using Assimp;
using Assimp.Configs;
using Connecter.IO;
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using Sybelio;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    abstract class AssimpSceneLoadSetup
    {
        #region Fields

        /// <summary>
        /// Light rotations in degrees. CreateLight converts them to radians before applying them,
        /// and a value of 0 skips that rotation.
        /// </summary>
        private readonly float mLightRotationAroundXAxis;
        private readonly float mLightRotationAroundYAxis;

        #endregion

        #region Methods

        public abstract bool IsSetupFor(FileExtension ext);

        #endregion

        #region Constructor

        protected AssimpSceneLoadSetup(
            float lightRotationAroundXAxis = -10f,
            float lightRotationAroundYAxis = -15f)
        {
            mLightRotationAroundXAxis = lightRotationAroundXAxis;
            mLightRotationAroundYAxis = lightRotationAroundYAxis;
        }

        #endregion

        #region Properties and Methods

        /// <summary>
        /// Assimp post-processing flags requested for the import. Subclasses can override this, as
        /// the Blend setup does with 0, which sets no flags.
        /// </summary>
        public virtual PostProcessSteps PostProcessSteps => PostProcessPreset.TargetRealTimeMaximumQuality;

        /// <summary>
        /// Builds a new list on every read, so a caller can add to it without affecting later
        /// reads. The single entry sets the normal smoothing angle to 66 degrees.
        /// </summary>
        public virtual List<PropertyConfig> ImporterProperties => new List<PropertyConfig>
        {
            new NormalSmoothingAngleConfig(66) 
        };

        public virtual CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = new CameraGL(viewport);
            camera.FieldOfview = cameraFOV;

            // Depth chooses the clip range. A box 0.5 deep gets planes from 0.01 to 100, while a
            // box 3 deep gets planes from 1 to 100000.
            if (sceneBoundingBox.Depth > 1)
            {
                camera.ClipPlaneNear = 1;
                camera.ClipPlaneFar = 100000;
            }
            else
            {
                camera.ClipPlaneNear = 0.01f;
                camera.ClipPlaneFar = 100f;
            }

            // The camera looks at the box center from the point GetCameraPosition returns, with
            // the box Y axis as up.
            camera.Up = sceneBoundingBox.YAxis;
            camera.Position = GetCameraPosition(sceneBoundingBox);
            camera.LookAt(sceneBoundingBox.Center);

            return camera;
        }

        public virtual LightGL CreateLight(AxisAlignedBoundingBox sceneBoundingBox, Color4 ambientColor)
        {
            const bool kAddLightToCameraPosition = false;

            // Because the constant is false, a point light is created and it is placed by position
            // rather than by direction.
            LightType lightType = kAddLightToCameraPosition ? LightType.Directional : LightType.Point;
            var light = new LightGL(lightType);
            light.IsLockedToCamera = true;

            const float kLightColor = 0.8f;
            const float kLightSpecularColor = 0.1f;
            light.ColorDiffuse = new Color4(kLightColor, kLightColor, kLightColor, 1f);
            light.ColorSpecular = new Color4(kLightSpecularColor, kLightSpecularColor, kLightSpecularColor, 1f);
            light.ColorAmbient = ambientColor;

            if (kAddLightToCameraPosition)
            {
                light.Direction = sceneBoundingBox.FrontBottomRight - sceneBoundingBox.Center;
                light.Direction.Normalize();
            }
            else
            {
                // The point light starts at the camera position mirrored through the origin, then
                // turns about Y and after that about X. Swapping that order changes the final
                // position, since rotations do not commute.
                light.Position = -GetCameraPosition(sceneBoundingBox);

                if (mLightRotationAroundYAxis != 0)
                {
                    light.Rotate(OpenTK.Axis.Y, Angle.InRadianceFromDegrees(mLightRotationAroundYAxis));
                }

                if (mLightRotationAroundXAxis != 0)
                {
                    light.Rotate(OpenTK.Axis.X, Angle.InRadianceFromDegrees(mLightRotationAroundXAxis));
                }
            }

            // A constant attenuation of 1 with zero linear and quadratic terms means, in the usual
            // attenuation model, the light does not fall off with distance.
            light.Attenuation = 1f;
            light.AttenuationLinear = 0f;
            light.AttenuationQuadratic = 0f;

            return light;
        }
        public virtual void ProcessScene(Scene scene) { }

        protected Vector3 GetCameraPosition(AxisAlignedBoundingBox sceneBoundingBox)
        {
            // Example: a box 2 wide, 3 high and 1 deep gives a distance of max(2, 3, 1) * 4 = 12.
            const float kCameraScaleFactor = 4f;

            float cameraDistanceFromFrontCenter = Math.Max(Math.Max(sceneBoundingBox.Width, sceneBoundingBox.Height), sceneBoundingBox.Depth) * kCameraScaleFactor;

            // Subtracting the negated Z axis adds it, so the camera sits the computed distance out
            // from the front center along the box's Z axis.
            return sceneBoundingBox.FrontCenter - (-sceneBoundingBox.ZAxis * cameraDistanceFromFrontCenter);
        }

        #endregion
    }

    class DefaultAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        /// <summary>
        /// Matches any extension, so it acts as the catch-all setup.
        /// </summary>
        public override bool IsSetupFor(FileExtension ext) => true;

        public DefaultAssimpSceneLoadSetup() : base(-10f, -15f) { }
    }

    class BlendAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        /// <summary>
        /// Requests no Assimp post-processing flags for Blend files.
        /// </summary>
        public override PostProcessSteps PostProcessSteps => 0;

        public override bool IsSetupFor(FileExtension ext) => ext.IsBlend();

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = base.CreateCamera(sceneBoundingBox, viewport, cameraFOV);

            // Reuses the base camera's distance from the origin, which is the length of its
            // position vector. The camera is then moved off the front center along the negative
            // box Y axis, with Z as up. LookAt is called again because the position changed.
            var cameraDistanceFromCenter = camera.Position.Length;
            camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.YAxis * cameraDistanceFromCenter;
            camera.Up = sceneBoundingBox.ZAxis;
            camera.LookAt(sceneBoundingBox.Center);

            return camera;
        }

        public BlendAssimpSceneLoadSetup() : base(-10f, -15f) { }
    }


    class C4DAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override bool IsSetupFor(FileExtension ext) => ext.IsC4D();

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = base.CreateCamera(sceneBoundingBox, viewport, cameraFOV);

            var cameraDistanceFromCenter = camera.Position.Length;
            // Places the camera on the negative Z side of the front center, opposite the base
            // setup, keeps Y as up, and aims it at the center again.
            camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.ZAxis * cameraDistanceFromCenter;
            camera.Up = sceneBoundingBox.YAxis;
            camera.LookAt(sceneBoundingBox.Center);

            return camera;
        }

        public C4DAssimpSceneLoadSetup() : base(-10f, -15f) { }
    }


    class BVHAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override bool IsSetupFor(FileExtension ext) => ext == FileExtensions.BVH;

        /// <summary>
        /// Multiplies every normal of each mesh that has normals by -1, reversing its direction.
        /// Meshes without normals are left unchanged.
        /// </summary>
        public override void ProcessScene(Scene scene)
        {
            foreach (var mesh in scene.Meshes)
            {
                if (mesh.HasNormals)
                {
                    for (var i = 0; i < mesh.Normals.Count; i++)
                    {
                        mesh.Normals[i] = mesh.Normals[i] * -1;
                    }
                }
            }
        }

        public BVHAssimpSceneLoadSetup() : base(-10f, -15f) { }
    }
}
