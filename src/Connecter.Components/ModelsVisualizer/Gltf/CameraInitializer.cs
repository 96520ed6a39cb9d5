/*
 * Builds a perspective camera framed on a scene's axis-aligned bounding box. CreateCamera fixes a
 * 45-degree field of view and picks clip planes from the box size. It takes the up direction from
 * the box's Y axis and places the camera back from the box's front center along its Z axis. It
 * calls LookAt last, after Up and Position are set, so the camera is aimed at the box center from
 * its final place. If either box axis has NaN components, the world Y or Z unit vector is used in
 * its place.
 */
using Assimp;
using OpenTK;
using System;
using Connecter;
using Sybelio.Graphics;


namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class CameraInitializer
    {
        public static CameraGL CreateCamera(Viewport viewport, AxisAlignedBoundingBox sceneBoundingBox)
        {
            var camera = new CameraGL(viewport);
            camera.FieldOfview = 45;

            SetNearAndFarClipPlanes(camera, sceneBoundingBox);
            camera.Up = GetUpDirection(sceneBoundingBox);
            camera.Position = GetPosition(sceneBoundingBox);
            camera.LookAt(sceneBoundingBox.Center);

            return camera;
        }

        private static Vector3 GetUpDirection(AxisAlignedBoundingBox sceneBoundingBox)
        {
            return sceneBoundingBox.YAxis.HasNaNComponents() ? Vector3.UnitY : sceneBoundingBox.YAxis;
        }

        private static void SetNearAndFarClipPlanes(CameraGL camera, AxisAlignedBoundingBox sceneBoundingBox)
        {
            // A box counts as small if any one side is under 1 unit. For example, 0.5 x 10 x 10
            // gets near 0.01 and far 100, while 2 x 3 x 5 gets near 1 and far 100000.
            bool isSmallBoundingBox = sceneBoundingBox.Width < 1 ||
                                      sceneBoundingBox.Height < 1 ||
                                      sceneBoundingBox.Depth < 1;

            if (isSmallBoundingBox)
            {
                camera.ClipPlaneNear = 0.01f;
                camera.ClipPlaneFar = 100;

            }
            else
            {
                camera.ClipPlaneNear = 1;
                camera.ClipPlaneFar = 100000;
            }
        }

        private static Vector3 GetPosition(AxisAlignedBoundingBox sceneBoundingBox)
        {
            // The distance is four times the largest side, so a 2 x 3 x 5 box gives 5 * 4 = 20.
            float distance = Math.Max(Math.Max(sceneBoundingBox.Width, sceneBoundingBox.Height), sceneBoundingBox.Depth) * 4;
            Vector3 cameraDirZ = sceneBoundingBox.ZAxis.HasNaNComponents() ? Vector3.UnitZ : sceneBoundingBox.ZAxis;
            // Subtracting the negated direction is the same as adding it, so the camera sits
            // `distance` units beyond the front center along the Z direction.
            return sceneBoundingBox.FrontCenter - -cameraDirZ * distance;
        }
    }
}
