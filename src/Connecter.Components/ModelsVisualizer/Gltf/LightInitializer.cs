/*
 * Builds point lights sized to a scene's bounding box. The main light sits on the Z axis at twice
 * the box's largest side. Its attenuation is chosen from fixed thresholds on that side. The
 * additional light is the same light rotated 90 degrees about the X axis.
 */
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics;
using System;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class LightInitializer
    {
        public static LightGL CreateLight(AxisAlignedBoundingBox sceneBoundingBox)
        {
            var largestSide = GetLargesSceneSideSide(sceneBoundingBox);
            // The Z position is largestSide + largestSide * 1, which is twice the side, so a
            // largest side of 5 gives z = 10.
            var light = new LightGL(LightType.Point)
            {
                ColorDiffuse = new OpenTK.Graphics.Color4(255, 255, 255, 255),
                Attenuation = GetAttenuation(largestSide),
                Position = new Vector3(0, 0, largestSide + (largestSide * 1f))
            };
            return light;
        }

        public static LightGL CreateAdditionalLight(AxisAlignedBoundingBox sceneBoundingBox)
        {
            var light = LightInitializer.CreateLight(sceneBoundingBox);
            light.Rotate(Axis.X, Angle.InRadianceFromDegrees(90f));

            return light;
        }

        /// <summary>
        /// Thresholds are tested from the largest size down and the first match wins. For example,
        /// 300 gives 1e-6, 1024 gives 2e-5, 1 falls through to the size &gt; 0.5 branch and gives
        /// 1, and 0.5 gives 2.
        /// </summary>
        private static float GetAttenuation(float size)
        {
            if (size >= 4096)
                return 1e-10f;
            if (size >= 2048)
                return 1e-8f;
            if (size >= 1024)
                return 2e-5f;
            if (size >= 512)
                return 1e-7f;
            if (size > 100)
                return 1e-6f;

            if (size > 10)
                return 1e-5f;
            else if (size > 1)
                return 0.01f;
            else if (size > 0.5)
                return 1f;
            else
                return 2;
        }

        private static float GetLargesSceneSideSide(AxisAlignedBoundingBox sceneBoundingBox)
        {
            return Math.Max(sceneBoundingBox.Depth, Math.Max(sceneBoundingBox.Width, sceneBoundingBox.Height));
        }
    }
}
