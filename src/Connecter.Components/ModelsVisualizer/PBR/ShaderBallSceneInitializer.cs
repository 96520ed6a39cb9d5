/*
 * Places the camera and a single point light around a preview model, scaling their distances by
 * the depth of its bounding box.
 */
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    class ShaderBallSceneInitializer
    {
        private const float MainLightAttenuation = 0.1f;       
        
        /// <summary>
        /// With depth 2, the camera sits at z = 6 on the axis with a far clip at 40 and a 45 degree
        /// field of view.
        /// </summary>
        public static ICamera CreateCamera(Viewport viewport, AxisAlignedBoundingBox boundingBox)
        {
            var boundingBoxDepth = boundingBox.Depth;
            
            var camera = new CameraGL(viewport);
            camera.ClipPlaneFar = boundingBoxDepth * 20f;
            camera.Position = new OpenTK.Vector3(0, 0, boundingBoxDepth * 3f);
            camera.FieldOfview = 45f;
            return camera;
        }
        
        public static ILight CreateLight(PBRSceneSettings settings, AxisAlignedBoundingBox boundingBox)
        {
            var boundingBoxDepth = boundingBox.Depth;
            // The single DiffuseLightColor value fills red, green and blue, giving a grey light at
            // full alpha.
            var color = new OpenTK.Graphics.Color4(settings.DiffuseLightColor, settings.DiffuseLightColor, settings.DiffuseLightColor, 1.0f);
            return InitializeMainLight(boundingBoxDepth, color);
        }                      

        private static ILight InitializeMainLight(float sphereRadius, OpenTK.Graphics.Color4 lightColor)
        {
            var light = new LightGL(LightType.Point);
            light.ColorDiffuse = lightColor;
            light.Attenuation = MainLightAttenuation;
            // The light is placed on the z axis at twice the given radius: a depth of 2 puts it at
            // z = 4. It is then rotated 20 degrees about X.
            light.Position = new OpenTK.Vector3(0, 0, sphereRadius + sphereRadius * 1f);
            light.Rotate(OpenTK.Axis.X, Sybelio.Graphics.Angle.InRadianceFromDegrees(20));
            return light;
        }
    }
}
