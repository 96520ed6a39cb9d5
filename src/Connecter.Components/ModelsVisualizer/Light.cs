/*
 * Defines light kinds and a light contract with diffuse, specular and ambient colors, position,
 * direction, a local-to-world transform, camera locking and attenuation, plus movement, rotation
 * and position-change operations.
 */
using System;
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    internal enum LightType
    {
        /// <summary>
        /// Undefined has value 0, so an unset LightType field defaults to Undefined.
        /// </summary>
        Undefined=0, Directional=1, Point=2, Spot=3, Ambient=4, Area=5
    }

    internal interface ILight
    {
        LightType LightType { get; }
        Color4 ColorDiffuse { get; set; }
        Color4 ColorSpecular { get; set; }
        Color4 ColorAmbient { get; set; }
        /// <summary>
        /// Position is read-only here, so callers relocate a light through ChangePosition or
        /// MoveForward/MoveBackward.
        /// </summary>
        Vector3 Position { get; }
        Vector3 Direction { get; set; }
        Matrix4 LocalToWorldMatrix { get; set; }
        bool IsLockedToCamera { get; set; }
        float Attenuation { get; set; }
        event EventHandler<PositionChangedEventArgs> PositionChanged;
        void MoveForward(double delta);
        void MoveBackward(double delta);
        void Rotate(Axis axis, Angle angle);
        void Rotate(Vector3 axis, Angle angle);
        void ChangePosition(Vector3 newPosition);
    }
}
