/*
 * Picks per-format import options for a model file and builds the starting camera and light for a
 * loaded scene from its axis-aligned bounding box. The abstract base holds the defaults: the
 * real-time maximum-quality post-process preset, a normal smoothing angle of 66, a camera placed
 * on the box's positive Z side with Y up, and a point light mirrored through the origin from that
 * camera position. Each subclass answers IsSetupFor for a file extension and overrides only what
 * differs. DefaultAssimpSceneLoadSetup accepts any extension. The Blend setup turns off
 * post-processing and moves the camera onto the Y axis with Z up; the C4D setup moves the camera
 * to the negative Z side.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System;
    using System.Collections.Generic;
    using Assimp;
    using Assimp.Configs;
    using Connecter.IO;
    using Sybelio.Graphics;
    using OpenTK;

    using Math = System.Math;

    internal abstract class AssimpSceneLoadSetup
    {
        /// <summary>
        /// Returns whether this setup applies to files with the given extension.
        /// </summary>
        public abstract bool IsSetupFor(FileExtension ext);

        public virtual PostProcessSteps PostProcessSteps
        {
            get { return PostProcessPreset.TargetRealTimeMaximumQuality; }
        }

        /// <summary>
        /// Returns a new list on each read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public virtual List<PropertyConfig> ImporterProperties
        {
            get { return new List<PropertyConfig>() { new NormalSmoothingAngleConfig(66.0f) }; }
        }

        /// <summary>
        /// The camera looks at the box center from GetCameraPosition, with the box Y axis as up.
        /// The clip planes are fixed at 1 and 100000 whatever the scene size.
        /// </summary>
        public virtual CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = new CameraGL(viewport) { FieldOfview = cameraFOV };
            camera.ClipPlaneNear = 1.0f;
            camera.ClipPlaneFar = 100000.0f;
            camera.Up = sceneBoundingBox.YAxis;
            camera.Position = this.GetCameraPosition(sceneBoundingBox);
            camera.LookAt(sceneBoundingBox.Center);
            return camera;
        }

        public virtual LightGL CreateLight(AxisAlignedBoundingBox sceneBoundingBox, OpenTK.Graphics.Color4 ambientColor)
        {
            bool isFollowingCamera = false;
            var type = isFollowingCamera ? LightType.Directional : LightType.Point;

            var light = new LightGL(type);
            light.IsLockedToCamera = true;
            light.ColorDiffuse = new OpenTK.Graphics.Color4(0.8f, 0.8f, 0.8f, 1.0f);
            light.ColorSpecular = new OpenTK.Graphics.Color4(0.8f, 0.8f, 0.8f, 1.0f);
            light.ColorAmbient = ambientColor;
            if (isFollowingCamera)
            {
                light.Direction = sceneBoundingBox.FrontBottomRight - sceneBoundingBox.Center;
                light.Direction.Normalize();
            }
            else
            {
                // The light starts at the camera position negated, which mirrors it through the
                // origin. It is then rotated -15 degrees about Y and -10 degrees about X.
                light.Position = -this.GetCameraPosition(sceneBoundingBox);
                light.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-15.0f));
                light.Rotate(Axis.X, Angle.InRadianceFromDegrees(-10.0f));
            }

            // A constant attenuation of 1 with zero linear and quadratic terms means the light's
            // intensity does not fall off with distance.
            light.Attenuation = 1.0f;
            light.AttenuationLinear = 0.0f;
            light.AttenuationQuadratic = 0.0f;

            return light;
        }

        /// <summary>
        /// The distance is four times the largest box extent. For example, a box 2 wide, 5 high and
        /// 3 deep gives scaleFactor 20. Subtracting the negated Z axis adds it, so the camera lands
        /// 20 units from FrontCenter along +Z.
        /// </summary>
        protected Vector3 GetCameraPosition(AxisAlignedBoundingBox sceneBoundingBox)
        {
            float scaleFactor = Math.Max(Math.Max(sceneBoundingBox.Width, sceneBoundingBox.Height), sceneBoundingBox.Depth) * 4;
            return sceneBoundingBox.FrontCenter - -sceneBoundingBox.ZAxis * scaleFactor;
        }
    }

    internal class DefaultAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override bool IsSetupFor(FileExtension ext)
        {
            return true;
        }
    }

    internal class BlendAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override PostProcessSteps PostProcessSteps
        {
            get { return PostProcessSteps.None; }
        }

        public override bool IsSetupFor(FileExtension ext)
        {
            return ext.IsBlend();
        }

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = base.CreateCamera(sceneBoundingBox, viewport, cameraFOV);

            // Reuses the base camera's distance from the origin (its Position length), not the
            // box-based scale factor. The camera then moves to FrontCenter minus the Y axis times
            // that distance, with Z as up.
            float scaleFactor = camera.Position.Length;
            camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.YAxis * scaleFactor;
            camera.Up = sceneBoundingBox.ZAxis;
            camera.LookAt(sceneBoundingBox.Center);
            return camera;
        }
    }

    internal class C4DAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override bool IsSetupFor(FileExtension ext)
        {
            return ext.IsC4D();
        }

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, Viewport viewport, float cameraFOV)
        {
            var camera = base.CreateCamera(sceneBoundingBox, viewport, cameraFOV);

            // Uses the same distance, but the camera goes to the negative Z side of FrontCenter
            // with Y up, opposite the base camera on the positive Z side.
            float scaleFactor = camera.Position.Length;
            camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.ZAxis * scaleFactor;
            camera.Up = sceneBoundingBox.YAxis;
            camera.LookAt(sceneBoundingBox.Center);
            return camera;
        }
    }
}
