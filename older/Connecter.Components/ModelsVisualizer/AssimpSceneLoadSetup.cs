/*
 * Per-format import and viewing defaults for loading model scenes. Each setup says whether it
 * handles a file extension, which post-processing steps and importer properties go to the
 * importer, and how to place a camera and a light from the scene's bounding box. The base class
 * supplies the defaults. The Blend setup turns post-processing off and views along another axis
 * with Z as up. The C4D setup only moves the camera. The default setup accepts every extension, so
 * a caller scanning a list of setups must put it last.
 */
using System.Collections.Generic;
using Assimp;
using Assimp.Configs;
using Connecter.IO;
using Connecter.Model;
using Sybelio.OpenGL;

namespace Connecter.Model.ModelsVisualizer
{
    internal abstract class AssimpSceneLoadSetup
    {
        public virtual PostProcessSteps PostProcessSteps
        {
            get { return PostProcessPreset.TargetRealTimeMaximumQuality; }
        }

        public virtual List<PropertyConfig> ImporterProperties
        {
            get
            {
				// Sets the importer's smoothing angle, in degrees, used when smooth normals are
				// generated.
				return new List<PropertyConfig> { new NormalSmoothingAngleConfig(66.0f) };
            }
        }

        public abstract bool IsSetupFor(Connecter.IO.FileExtension ext);

        public virtual CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, float cameraFOV)
        {
            var Camera = new CameraGL();
            Camera.FieldOfview = cameraFOV;
            Camera.ClipPlaneNear = 0.1f;
            Camera.ClipPlaneFar = 100000.0f;
            float SceneBoundingBoxLongestSide = System.Math.Max(System.Math.Max(sceneBoundingBox.Width, sceneBoundingBox.Height), sceneBoundingBox.Depth);
            // Backs off four times the longest side so the whole box fits in view; for example, a
            // 2 x 3 x 1 box gives a distance of 12.
            float CameraDistance = SceneBoundingBoxLongestSide * 4.0f;
            Camera.Up = sceneBoundingBox.YAxis;
            // Subtracting the negated Z axis places the camera in front of the box along +Z,
            // looking back at its centre.
            Camera.Position = sceneBoundingBox.FrontCenter - -sceneBoundingBox.ZAxis * CameraDistance;
            Camera.LookAt(sceneBoundingBox.Center);
            return Camera;
        }

        public virtual LightGL CreateLight(AxisAlignedBoundingBox sceneBoundingBox, OpenTK.Graphics.Color4 ambientColor)
        {
            const bool CREATE_DIRECTIONAL_LIGHT = true;
            // The constant selects a directional light here, and the direction below is set only
            // in that case.
            LightType LightType = CREATE_DIRECTIONAL_LIGHT ? LightType.Directional : LightType.Spot;
            var Light = new LightGL(LightType);
            Light.ColorDiffuse = new OpenTK.Graphics.Color4(1.0f, 1.0f, 1.0f, 1.0f);
            Light.ColorSpecular = new OpenTK.Graphics.Color4(1.0f, 1.0f, 1.0f, 1.0f);
            Light.ColorAmbient = ambientColor;
            if (CREATE_DIRECTIONAL_LIGHT)
            {
                // The light direction points from the box centre toward its front-bottom-right
                // corner, normalised to unit length.
                Light.Direction = sceneBoundingBox.FrontBottomRight - sceneBoundingBox.Center;
                Light.Direction.Normalize();
            }
            // A constant term of 1 with zero linear and quadratic terms means the light does not
            // fall off with distance.
            Light.AttenuationConstant = 1.0f;
            Light.AttenuationLinear = 0.0f;
            Light.AttenuationQuadratic = 0.0f;
            return Light;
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

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, float cameraFOV)
        {
            CameraGL Camera = base.CreateCamera(sceneBoundingBox, cameraFOV);
            // Reuses the length of the base camera's position vector, measured from the origin, as
            // the new distance.
            float CameraDistance = Camera.Position.Length;
            // Places the camera along -Y from the front centre and makes Z the up direction.
            Camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.YAxis * CameraDistance;
            Camera.Up = sceneBoundingBox.ZAxis;
            Camera.LookAt(sceneBoundingBox.Center);
            return Camera;
        }
    }

    internal class C4DAssimpSceneLoadSetup : AssimpSceneLoadSetup
    {
        public override bool IsSetupFor(FileExtension ext)
        {
            return ext.IsC4D();
        }

        public override CameraGL CreateCamera(AxisAlignedBoundingBox sceneBoundingBox, float cameraFOV)
        {
            CameraGL Camera = base.CreateCamera(sceneBoundingBox, cameraFOV);
            float CameraDistance = Camera.Position.Length;
            // Unlike the base setup, this moves the camera toward -Z of the front centre and keeps
            // Y as up.
            Camera.Position = sceneBoundingBox.FrontCenter - sceneBoundingBox.ZAxis * CameraDistance;
            Camera.Up = sceneBoundingBox.YAxis;
            Camera.LookAt(sceneBoundingBox.Center);
            return Camera;
        }
    }
}
