/*
 * Starting camera yaw (-π/3, -60°) and pitch (π/6, 30°), in radians.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class AssimpCameraSettings
    {
        public const double InitialYaw = -Math.PI/3;
        public const double InitialPitch = Math.PI * 1/6;
    }
}
