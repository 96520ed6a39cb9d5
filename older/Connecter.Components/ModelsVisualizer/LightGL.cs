/*
 * Implements a light on top of the library Light class, keeping its own copy of the light type for
 * ILight. Directional lights rotate their Direction, and other types rotate their Position about
 * the world origin. Every position change goes through ChangePosition, so PositionChanged fires.
 */
using System;
using Connecter.Model.Interop;
using FilePreviewGeneratorLibrary;
using OpenTK;

namespace Connecter.Model.ModelsVisualizer
{
    class LightGL : FilePreviewGeneratorLibrary.Light, ILight
    {
        private readonly LightType mLightType;

        LightType ILight.LightType
        {
            get
            {
                return this.mLightType;
            }
        }

        public LightGL(LightType type)
        {
            // The type is stored both here and in the base class so both views of the light agree.
            mLightType = type;

            base.LightType = type;
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        /// <summary>
        /// Steps toward the world origin along the line through it; Position (0,0,10) with delta 2
        /// becomes (0,0,8).
        /// </summary>
        public void MoveForward(double delta)
        {
            Move(-Position.Normalized(), delta);
        }

        public void MoveBackward(double delta)
        {
            Move(Position.Normalized(), delta);
        }

        public void Move(Vector3 v, double delta)
        {
            var dv = v * (float)delta;
            ChangePosition(Position + dv);
        }

        /// <summary>
        /// Rotation centers on the world origin; the Axis and Vector3 overloads differ only in how
        /// the axis is given.
        /// </summary>
        public void Rotate(Axis axis, Angle angle)
        {
            if (mLightType == LightType.Directional)
            {
                Direction = Direction.RotateAroundAxis(axis, angle.Value);
                Direction.Normalize();
            }
            else
            {
                ChangePosition(Position.RotateAroundAxis(axis, angle.Value));
            }
        }

        public void Rotate(Vector3 axis, Angle angle)
        {
            if (mLightType == LightType.Directional)
            {
                Direction = Direction.RotateAroundAxis(axis, angle.Value);
                Direction.Normalize();
            }
            else
            {
                ChangePosition(Position.RotateAroundAxis(axis, angle.Value));
            }
        }

        /// <summary>
        /// Raises PositionChanged with the previous and new positions after the base Position is
        /// updated.
        /// </summary>
        public void ChangePosition(Vector3 newPosition)
        {
            var oldValue = Position;
            Position = newPosition;

            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldValue, newPosition));
        }
    }
}
