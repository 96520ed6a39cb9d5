/*
 * Holds the colour, position, direction, attenuation and transform values of one light, and moves
 * or turns it. Position changes made through ChangePosition, which Move and the non-directional
 * branch of Rotate use, raise PositionChanged; assigning Position directly does not. GetState and
 * SetState copy the values to and from a LightState, converting colours, vectors and the matrix to
 * their transfer types.
 */
using OpenTK;
using OpenTK.Graphics;
using System;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    class LightGL : ILight
    {
        public LightType LightType { get; private set; }

        public Color4 ColorDiffuse { get; set; }
        public Color4 ColorSpecular {get;set; }
        public Color4 ColorAmbient { get; set; }
        
        public Vector3 Position { get; set ; }

        public Vector3 Direction { get; set; }

        public Matrix4 LocalToWorldMatrix { get; set ; }

        public float Intensity { get; set; }

        public float Attenuation { get; set; }

        public float AttenuationLinear { get; set; }
        public float AttenuationQuadratic { get; set; }

        public bool IsLockedToCamera { get; set; }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public LightGL(LightType type)
        {
            LightType = type;
            Intensity = 1.0f;
            LocalToWorldMatrix = Matrix4.Identity;
        }

        /// <summary>
        /// Intensity and LightType are not part of the snapshot, so SetState leaves them as they
        /// are.
        /// </summary>
        public LightState GetState()
        {
            return new LightState(ColorDiffuse.ToSystemMediaColor(),
                                  ColorSpecular.ToSystemMediaColor(),
                                  ColorAmbient.ToSystemMediaColor(),
                                  Position.ToDTO(), 
                                  Direction.ToDTO(),
                                  LocalToWorldMatrix.ToDTO(),
                                  Attenuation,
                                  AttenuationLinear,
                                  AttenuationQuadratic,
                                  IsLockedToCamera);
        }

        public void SetState(LightState state)
        {
            ColorDiffuse = state.ColorDiffuse.ToOpenTKColor();
            ColorSpecular = state.ColorSpecular.ToOpenTKColor();
            ColorAmbient = state.ColorAmbient.ToOpenTKColor();
            Position = state.Position.ToVector3();
            Direction = state.Direction.ToVector3();
            LocalToWorldMatrix = state.LocalToWorldMatrix.ToMatrix4();
            Attenuation = state.Attenuation;
            AttenuationLinear = state.AttenuationLinear;
            AttenuationQuadratic = state.AttenuationQuadratic;
            IsLockedToCamera = state.IsLockedToCamera;
        }

        /// <summary>
        /// Moves along −Position normalized, that is, toward the world origin: at (0,0,10) a delta
        /// of 2 gives (0,0,8). MoveBackward moves away from the origin.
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
            var movement = v * (float)delta;
            ChangePosition(Position + movement);
        }

        /// <summary>
        /// Directional lights turn their direction, which raises no event. Other types orbit their
        /// position about an axis through the origin via ChangePosition, so PositionChanged fires.
        /// </summary>
        public void Rotate(Axis axis, Angle angle)
        {
            if(LightType == LightType.Directional)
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
        /// Same branching as the Axis overload, for an arbitrary axis vector.
        /// </summary>
        public void Rotate(Vector3 axis, Angle angle)
        {
            if (LightType == LightType.Directional)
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
        /// Equal positions return early so listeners only hear real moves. The old value is
        /// captured before the assignment so the event can report both.
        /// </summary>
        public void ChangePosition(Vector3 newPosition)
        {
            if (Position == newPosition)
                return;

            var oldPosition = Position;
            Position = newPosition;
            OnPositionChanged(oldPosition, newPosition);
        }

        private void OnPositionChanged(Vector3 oldPostion, Vector3 newPosition)
        {
            if(PositionChanged != null)
            {
                PositionChanged(this, new PositionChangedEventArgs(oldPostion, newPosition));
            }
        }


    }
}
