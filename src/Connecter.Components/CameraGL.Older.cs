/*
 * Keeps a perspective camera as a position plus a unit view direction and unit up vector. From
 * these it derives the side vectors, the camera and local matrices, and a projection built from
 * the field of view, the clip planes and the viewport's aspect ratio. Movement goes through the
 * Position setter, which raises PositionChanged with the old and new point. LookAt, SetState and
 * the restore methods re-aim the camera and raise TransformChanged. A stack of (up, direction,
 * position) snapshots lets callers save a view and return to it.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using Viewport = Sybelio.Graphics.Viewport;

namespace Connecter.Components
{
  internal class CameraGL : ICamera
  {
    /// <summary>
    /// Each snapshot holds Item1 = up, Item2 = direction, Item3 = position, the order PushState
    /// writes and both restore methods read.
    /// </summary>
    private readonly Stack<Tuple<Vector3, Vector3, Vector3>> mStates;

    private float mFieldOfView;
    private Vector3 mPosition;
    private Vector3 mDirection;
    private Vector3 mUp;
    #region properties

    public float ClipPlaneFar { get; set; }

    public float ClipPlaneNear { get; set; }

    public float FieldOfview
    {
      get
      {
        return mFieldOfView;
      }
      set
      {
        // Stores the full angle, in radians, from a value given in degrees: 90 becomes 90 * (pi /
        // 180), about 1.571. The getter returns the stored radians, so reading and writing back
        // converts it again.
        mFieldOfView = value * (MathHelper.Pi / 180f);
      }
    }

    public float AspectRatio
    {
      get
      {
        return Viewport.AspectRatio;
      }
    }

    public Vector3 Position
    {
      get
      {
        return mPosition;
      }
      set
      {
        if (mPosition == value)
        {
          return;
        }
        var oldPosition = mPosition;
        mPosition = value;

        OnPositionChaned(oldPosition, value);
      }
    }

    public Vector3 Direction
    {
      get
      {
        return mDirection;
      }
      set
      {
        // The new up is computed as Direction × Right, where Right is taken from the old up, so up
        // only tilts as far as it must to stay perpendicular.
        mDirection = value.Normalized();
        RecalculateUp();
      }
    }

    public Vector3 Up
    {
      get
      {
        return mUp;
      }
      set
      {
        mUp = value.Normalized();
        // The new direction is Up × Left, where Left comes from the new up and the old direction.
        RecalculateDirection();
      }
    }

    public Vector3 Down
    {
      get
      {
        return -Up;
      }
    }

    public Vector3 Right
    {
      get
      {
        // With the default up (0,1,0) and direction (0,0,-1), Up × Direction gives (-1,0,0), and
        // Left below gives (1,0,0).
        Vector3 cross = Vector3.Cross(Up, Direction);
        cross.Normalize();
        return cross;
      }
    }

    public Vector3 Left
    {
      get
      {
        Vector3 cross = Vector3.Cross(Up, -Direction);
        cross.Normalize();
        return cross;
      }
    }

    public Matrix4 WorldToCameraMatrix
    {
      get
      {
        Matrix4 worldToCameraMatrix = CameraToWorldMatrix;
        worldToCameraMatrix.Invert();
        return worldToCameraMatrix;
      }
    }

    public Matrix4 CameraToWorldMatrix
    {
      get
      {
        var dir = -Direction;
        dir.Normalize();
        // Rows are the camera axes and then the position, in OpenTK's row-vector layout. At the
        // default orientation, Left, Up and the reversed direction are (1,0,0), (0,1,0) and
        // (0,0,1), so the rotation part is the identity and the last row is the plain translation.
        return new Matrix4(Left.X, Left.Y, Left.Z, 0,
                           Up.X, Up.Y, Up.Z, 0,
                           dir.X, dir.Y, dir.Z, 0,
                           Position.X, Position.Y, Position.Z, 1);
      }
    }

    public Matrix4 ProjectionMatrix
    {
      get
      {
        // OpenTK expects the angle in radians, which is what the field stores. It throws for an
        // angle outside (0, pi], for a non-positive aspect or plane distance, and when the near
        // plane is not below the far plane.
        return Matrix4.CreatePerspectiveFieldOfView(FieldOfview, AspectRatio, ClipPlaneNear, ClipPlaneFar);
      }
    }

    public Matrix4 LocalToWorldMatrix
    {
      get
      {
        // This uses Right and the unreversed direction, so at the default orientation its first
        // and third rows are (-1,0,0) and (0,0,-1).
        return new Matrix4(Right.X, Right.Y, Right.Z, 0,
                           Up.X, Up.Y, Up.Z, 0,
                           Direction.X, Direction.Y, Direction.Z, 0,
                           Position.X, Position.Y, Position.Z, 1);
      }
    }

    public Viewport Viewport { get; private set; }

    #endregion

    #region construction

    private CameraGL()
    {
      mStates = new Stack<Tuple<Vector3, Vector3, Vector3>>();
    }

    public CameraGL(Viewport viewport)
      : this()
    {
      Viewport = viewport;
      // This sets the field through the property, so 45 here is taken as degrees and converted to
      // radians.
      FieldOfview = 45f;
      ClipPlaneNear = 1f;
      ClipPlaneFar = 40f;
      // The fields are written directly, so construction raises no event; the default view looks
      // down -Z with +Y up.
      mUp = Vector3.UnitY;
      mDirection = -Vector3.UnitZ;
    }

    #endregion

    #region methods

    public void MoveForward(double delta)
    {
      Move(Direction, delta);
    }

    public void MoveBackward(double delta)
    {
      Move(-Direction, delta);
    }

    public void MoveUp(double delta)
    {
      Move(Up, delta);
    }

    public void MoveDown(double delta)
    {
      Move(Down, delta);
    }

    public void MoveLeft(double delta)
    {
      Move(Left, delta);
    }

    public void MoveRight(double delta)
    {
      Move(Right, delta);
    }

    public void Move(Vector3 v, double delta)
    {
      var delta1 = v * (float)delta;
      // Assigning through the property raises PositionChanged once, unless the scaled step is
      // zero.
      Position += delta1;
    }

    public void LookAt(Vector3 target)
    {
      // Builds an orthonormal frame: the direction toward the target, then right = Up × dir, then
      // up = dir × right. For example, at the origin looking at (0,0,-5) with up (0,1,0): dir is
      // (0,0,-1), right is (-1,0,0) and up stays (0,1,0). The target must differ from Position and
      // not lie straight along Up.
      Vector3 dir = target - Position;
      dir.Normalize();
      Vector3 right = Vector3.Cross(Up, dir);
      right.Normalize();
      Vector3 tmpUp = Vector3.Cross(dir, right);
      tmpUp.Normalize();
      mUp = tmpUp;
      mDirection = dir;

      OnTransformChanged();
    }

    public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation)
    {
      // Shifts the camera so the pivot is the origin, rotates it, then shifts it back; each of the
      // three Position writes can raise PositionChanged. Up is turned as well, so LookAt rebuilds
      // the frame from the rotated up vector.
      Position -= pivot;
      Position = rotation * Position;
      Up = rotation * Up;
      Position += pivot;

      LookAt(lookAtTarget);
    }

    public void Rotate(Vector3 Pivot, Vector3 LookAtTarget, Vector3 up, double yaw, double pitch)
    {
      Matrix3 rotation = Matrix3.CreateFromAxisAngle(up, (float)yaw);
      Rotate(Pivot, LookAtTarget, rotation);

      // After the yaw, the pitch axis is the camera's current side axis found through the view
      // matrix, so the tilt applies to the already-yawed camera.
      Vector3 cameraRight = WorldToCameraMatrix.TransformDirectionOnlyRightHandedNotation(new Vector3(1, 0, 0));
      cameraRight.Normalize();
      rotation = Matrix3.CreateFromAxisAngle(cameraRight, (float)pitch);
      Rotate(Pivot, LookAtTarget, rotation);
    }

    public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation, double angle)
    {
      Position -= pivot;
      Position = Position.RotateAroundAxis(axisOfRotation, angle);
      Up = Up.RotateAroundAxis(axisOfRotation, angle);
      Position += pivot;

      LookAt(lookAtTarget);
    }

    public void RestoreState()
    {
      // Peeks, so the snapshot stays on the stack for later restores; an empty stack does nothing
      // and raises no event. Up is set before Direction, so the final up is recomputed from the
      // stored direction.
      if (mStates.Count > 0)
      {
        Tuple<Vector3, Vector3, Vector3> state = mStates.Peek();
        Up = state.Item1;
        Direction = state.Item2;
        Position = state.Item3;

        OnTransformChanged();
      }
    }

    public void RestoreAndPopState()
    {
      if (mStates.Count > 0)
      {
        Tuple<Vector3, Vector3, Vector3> state = mStates.Pop();
        Up = state.Item1;
        Direction = state.Item2;
        Position = state.Item3;

        OnTransformChanged();
      }
    }

    public void PopState()
    {
      if (mStates.Count > 0)
      {
        mStates.Pop();
      }
    }

    public void PushState()
    {
      var state = new Tuple<Vector3, Vector3, Vector3>(Up, Direction, Position);
      mStates.Push(state);
    }

    public CameraState GetCurrentState()
    {
      return new CameraState(Up, Direction, Position);
    }

    public void SetState(CameraState state)
    {
      Up = state.Up;
      Direction = state.Direction;
      Position = state.Position;

      OnTransformChanged();
    }

    public ICamera WithViewport(Viewport viewport)
    {
      // The copy starts with its own empty state stack and no subscribers. The initializer runs
      // after the constructor's 45-degree default, so the source's stored radians replace that
      // default.
      return new CameraGL(viewport)
                {
                  mUp = mUp,
                  mPosition = mPosition,
                  mDirection = mDirection,
                  mFieldOfView = mFieldOfView,
                  ClipPlaneFar = ClipPlaneFar,
                  ClipPlaneNear = ClipPlaneNear
                };
    }
    #endregion

    #region private methods

    private void RecalculateUp()
    {
      Vector3 right = Right;
      Vector3 tmpUp = Vector3.Cross(Direction, right);
      tmpUp.Normalize();
      mUp = tmpUp;
    }

    private void RecalculateDirection()
    {
      Vector3 left = Left;
      mDirection = Vector3.Cross(Up, left);
    }

    #endregion


    #region Events

    public event EventHandler TransformChanged;

    private void OnTransformChanged()
    {
      var handler = TransformChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    public event EventHandler<PositionChangedEventArgs> PositionChanged;

    private void OnPositionChaned(Vector3 oldPosition, Vector3 newPosition)
    {
      var handler = PositionChanged;
      if (handler != null)
      {
        handler(this, new PositionChangedEventArgs(oldPosition, newPosition));
      }
    }

    #endregion


    public int SavedStatesCount
    {
      get
      {
        return mStates.Count;
      }
    }
  }

  internal class PositionChangedEventArgs
  {
    public Vector3 OldPosition { get; private set; }

    public Vector3 NewPosition { get; private set; }

    public Vector3 Delta
    {
      get
      {
        return NewPosition - OldPosition;
      }
    }

    public PositionChangedEventArgs(Vector3 oldPosition, Vector3 newPosition)
    {
      OldPosition = oldPosition;
      NewPosition = newPosition;
    }
  }

  internal class CameraState
  {
    public Vector3 Up { get; private set; }

    public Vector3 Direction { get; private set; }

    public Vector3 Position { get; private set; }

    internal CameraState(Vector3 up, Vector3 direction, Vector3 position)
    {
      Up = up;
      Position = position;
      Direction = direction;
    }
  }
}
