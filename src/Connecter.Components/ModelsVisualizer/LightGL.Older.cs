/*
 * Holds a light's colors, attenuation and placement, and moves it. Position changes made through
 * ChangePosition raise PositionChanged with the old and new points, and only when the point
 * actually differs. A directional light rotates its direction instead of its position.
 */
using System;
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
  internal class LightGL : ILight
  {
    #region Properties

    public LightType LightType { get; private set; }

    public Color4 ColorDiffuse { get; set; }

    public Color4 ColorSpecular { get; set; }

    public Color4 ColorAmbient { get; set; }

    public Vector3 Position { get; set; }

    public Vector3 Direction { get; set; }

    public Matrix4 LocalToWorldMatrix { get; set; }

    public float Attenuation { get; set; }

    public float AttenuationLinear { get; set; }

    public float AttenuationQuadratic { get; set; }

    public bool IsLockedToCamera { get; set; }

    #endregion

    #region Events

    public event EventHandler<PositionChangedEventArgs> PositionChanged;


    #endregion


    #region construction

    public LightGL(LightType type)
    {
      LightType = type;
      LocalToWorldMatrix = Matrix4.Identity;
    }

    #endregion

    #region methods

    public void MoveForward(double delta)
    {
      // Forward means toward the origin along the light's own position vector: a light at (0,0,10)
      // with delta 2 ends at (0,0,8). A light at the origin would give a zero vector to normalize.
      Move(-Position.Normalized(), delta);
    }

    public void MoveBackward(double delta)
    {
      Move(Position.Normalized(), delta);
    }

    public void Move(Vector3 v, double delta)
    {
      var delta1 = v * (float)delta;
      ChangePosition(Position + delta1);
    }

    public void Rotate(Axis axis, Angle angle)
    {
      // For a directional light only the direction turns and no PositionChanged is raised; other
      // types move their position instead.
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

    public void ChangePosition(Vector3 newPosition)
    {
      // Writing Position directly raises no event; this method is the path that notifies
      // listeners.
      if (Position == newPosition)
      {
        return;
      }
      var oldPosition = Position;
      Position = newPosition;

      OnPositionChanged(oldPosition, newPosition);
    }

    #endregion

    #region node updated event

    private void OnPositionChanged(Vector3 oldPostion, Vector3 newPosition)
    {
      var handler = PositionChanged;

      if (handler != null)
      {
        handler(this, new PositionChangedEventArgs(oldPostion, newPosition));
      }
    }

    #endregion
  }
}
