/*
 * Models a movable camera as a position plus a unit Direction and Up kept perpendicular to each
 * other. From these it derives the side vectors, a camera-to-world matrix, its inverse as the view
 * matrix, and a perspective projection. Setting Direction or Up renormalizes and recomputes the
 * other axis, while LookAt writes both fields at once. Every position change goes through the
 * Position setter, so each move and rotation raises PositionChanged. A stack of (Up, Direction,
 * Position) snapshots lets callers save a view and later peek at, restore or pop it; CameraState
 * carries the same triple as a standalone snapshot.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using Connecter.Model.Interop;
using FilePreviewGeneratorLibrary;
using Sybelio.OpenGL.PBR;

namespace Connecter.Model
{
    class CameraGL : ICamera, IGLPbrCamera
    {
        /// <summary>
        /// Number of snapshots on the state stack; zero means RestoreState and RestoreAndPopState
        /// do nothing.
        /// </summary>
        public int SavedStatesCount
        {
            get
            {
                return mStates.Count;
            }
        }

        public float ClipPlaneFar { get; set; }
        public float ClipPlaneNear { get; set; }
        /// <summary>
        /// The setter takes degrees and stores half of the angle in radians, so 45 becomes 22.5
        /// degrees, about 0.3927. The getter returns that stored radian half-angle, so a value read
        /// here cannot be assigned back unchanged.
        /// </summary>
        public float FieldOfview
        {
            get
            {
                return mFieldOfView;
            }
            set
            {
                mFieldOfView = value * 0.5f * ((float)Math.PI / 180f);
            }
        }
        public float AspectRatio { get; set; }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public Vector3 Position
        {
            get
            {
                return mPosition;
            }

            // Raises PositionChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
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
            // Normalizes first, then rebuilds Up through Right as the part of the old Up
            // perpendicular to the new Direction, so the two stay orthogonal.
            set
            {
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
            // Normalizes, then rebuilds Direction through Left as the old Direction's component
            // perpendicular to the new Up, normalized.
            set
            {

                mUp = value.Normalized();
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

        /// <summary>
        /// Cross(Up, Direction); with the default Up (0,1,0) and Direction (0,0,-1) this gives
        /// (-1,0,0), and Left gives (1,0,0).
        /// </summary>
        public Vector3 Right
        {
            get
            {
                var v = Vector3.Cross(Up, Direction);
                v.Normalize();
                return v;
            }
        }

        public Vector3 Left
        {
            get
            {
                var v = Vector3.Cross(Up, -Direction);
                v.Normalize();
                return v;
            }
        }

        /// <summary>
        /// Same matrix as ViewMatrix, the inverse of Transform.
        /// </summary>
        public Matrix4 WorldToCameraMatrix
        {
            get
            {
                return this.ViewMatrix;
            }
        }

        public Matrix4 Transform
        {
            get
            {
                return CreateCameraToWorldMatrix();
            }
        }

        /// <summary>
        /// Built fresh on every read by inverting the camera-to-world matrix, so it reflects the
        /// current axes and Position.
        /// </summary>
        public Matrix4 ViewMatrix
        {
            get
            {
                var value = CreateCameraToWorldMatrix();
                value.Invert();
                return value;
            }
        }


        public Matrix4 Projection
        {
            get
            {
                // FieldOfview holds the half-angle in radians, so it is doubled for the projection.
                // OpenTK throws if it is outside (0, pi), if the near plane is not positive, or if
                // near is not less than far.
                return Matrix4.CreatePerspectiveFieldOfView(FieldOfview * 2f, AspectRatio, ClipPlaneNear, ClipPlaneFar);
            }
        }

        Matrix4 IGLPbrCamera.ProjectionMatrix
        {
            get
            {
                return this.Projection;
            }
        }

        /// <summary>
        /// Defaults are a square aspect, a 45 degree field of view, near 1, far 40, looking down -Z
        /// with +Y up, and no saved states.
        /// </summary>
        public CameraGL()
        {
            AspectRatio = 1;
            // This goes through the setter, so 45 degrees gets the degree conversion.
            FieldOfview = 45;
            ClipPlaneNear = 1;
            ClipPlaneFar = 40;

            mUp = Vector3.UnitY;
            mDirection = -Vector3.UnitZ;

            mStates = new Stack<Tuple<Vector3, Vector3, Vector3>>();
        }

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

        /// <summary>
        /// Adds v scaled by delta through the Position setter, so one PositionChanged fires per
        /// move; v is not normalized here, so its length scales the step.
        /// </summary>
        public void Move(Vector3 v, double delta)
        {
            var dv = v * (float)delta;

            Position += dv;
        }

        /// <summary>
        /// Aims at target without moving: Right comes from the current Up crossed with the new
        /// direction, and Up is rebuilt from direction and Right. It needs target to differ from
        /// Position and the current Up not to be parallel to the new direction. Fields are written
        /// directly, so no recalculation or event runs.
        /// </summary>
        public void LookAt(Vector3 target)
        {
            var direction = (target - Position);
            direction.Normalize();

            var right = Vector3.Cross(Up, direction);
            right.Normalize();

            var up = Vector3.Cross(direction, right);
            up.Normalize();

            mUp = up;
            mDirection = direction;
        }

        /// <summary>
        /// Orbits Position about pivot by translating to pivot-relative coordinates, rotating, and
        /// translating back, then re-aims at lookAtTarget. Position is assigned three times, so
        /// PositionChanged fires three times, the middle events carrying pivot-relative values. Up
        /// is rotated first so LookAt derives Right from the rotated frame.
        /// </summary>
        public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation)
        {
            Position -= pivot;
            Position = rotation * Position;
            Up = rotation * Up;
            Position += pivot;

            LookAt(lookAtTarget);
        }

        /// <summary>
        /// Applies yaw about the given up axis first, then pitch about the camera's side axis read
        /// after the yaw, found by applying WorldToCameraMatrix to the X unit vector. Swapping the
        /// order would pitch about the pre-yaw axis.
        /// </summary>
        public void Rotate(Vector3 Pivot, Vector3 LookAtTarget, Vector3 up, double yaw, double pitch)
        {
            var rot = Matrix3.CreateFromAxisAngle(up, (float)yaw);
            this.Rotate(Pivot, LookAtTarget, rot);

            var camRight = this.WorldToCameraMatrix.TransormDirectionOnly(new Vector3(1, 0, 0));
            camRight.Normalize();
            rot = Matrix3.CreateFromAxisAngle(camRight, (float)pitch);
            this.Rotate(Pivot, LookAtTarget, rot);
        }

        /// <summary>
        /// Rotates about the world origin and then looks at the origin.
        /// </summary>
        public void Rotate(Vector3 axisOfRotation, double angle)
        {
            Rotate(new Vector3(0, 0, 0), new Vector3(0, 0, 0), axisOfRotation, angle);
        }

        /// <summary>
        /// Same pivot-relative pattern as the matrix overload, using RotateAroundAxis with angle
        /// for both Position and Up.
        /// </summary>
        public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation, double angle)
        {
            Position -= pivot;
            Position = Position.RotateAroundAxis(axisOfRotation, angle);
            Up = Up.RotateAroundAxis(axisOfRotation, angle);
            Position += pivot;

            LookAt(lookAtTarget);
        }

        /// <summary>
        /// Reapplies the top snapshot without removing it; an empty stack is a no-op. Up is set
        /// before Direction: the Up setter recomputes Direction, then the Direction setter rebuilds
        /// Up from the saved direction, giving back the saved pair when they were perpendicular.
        /// Position goes last and raises PositionChanged.
        /// </summary>
        public void RestoreState()
        {
            if (mStates.Count <= 0)
            {
                return;
            }

            var state = mStates.Peek();
            Up = state.Item1;
            Direction = state.Item2;
            Position = state.Item3;
        }

        /// <summary>
        /// Like RestoreState, but removes the snapshot it applies.
        /// </summary>
        public void RestoreAndPopState()
        {
            if (mStates.Count <= 0)
            {
                return;
            }

            var state = mStates.Pop();
            Up = state.Item1;
            Direction = state.Item2;
            Position = state.Item3;
        }

        /// <summary>
        /// Discards the top snapshot without changing the camera; an empty stack is ignored.
        /// </summary>
        public void PopState()
        {
            if (mStates.Count <= 0)
            {
                return;
            }

            mStates.Pop();
        }

        /// <summary>
        /// The tuple order Up, Direction, Position must match the Item1 to Item3 reads in the
        /// restore methods.
        /// </summary>
        public void PushState()
        {
            var state = new Tuple<Vector3, Vector3, Vector3>(Up, Direction, Position);
            mStates.Push(state);
        }

        public CameraState GetCurrentState()
        {
            return new CameraState(Up, Direction, Position);
        }

        /// <summary>
        /// Uses the same assignment order as RestoreState, for the same reason.
        /// </summary>
        public void SetState(CameraState state)
        {
            Up = state.Up;
            Direction = state.Direction;
            Position = state.Position;
        }

        void RecalculateUp()
        {
            var right = Right;
            var up = Vector3.Cross(Direction, right);
            up.Normalize();

            mUp = up;
        }

        void RecalculateDirection()
        {
            // Left is unit length and perpendicular to the new Up, so their cross product is
            // already unit length.
            var left = Left;
            mDirection = Vector3.Cross(Up, left);
        }

        /// <summary>
        /// Rows are Left, Up, the negated Direction and Position, in OpenTK's row-vector layout
        /// where the last row holds the translation. The camera's local X axis is therefore Left,
        /// and it looks down its local -Z.
        /// </summary>
        Matrix4 CreateCameraToWorldMatrix()
        {
            var nd = -Direction;
            nd.Normalize();

            return new Matrix4(
                                   Left.X, Left.Y, Left.Z, 0,
                                   Up.X, Up.Y, Up.Z, 0,
                                   nd.X, nd.Y, nd.Z, 0,
                                   Position.X, Position.Y, Position.Z, 1
                );
        }

        private void OnPositionChaned(Vector3 oldPosition, Vector3 newPosition)
        {
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldPosition, newPosition));
        }

        private float mFieldOfView;

        private Vector3 mPosition;

        private Vector3 mDirection;

        private Vector3 mUp;

        /// <summary>
        /// Snapshots as (Up, Direction, Position), kept for the camera's lifetime.
        /// </summary>
        private readonly Stack<Tuple<Vector3, Vector3, Vector3>> mStates;
    }

    class PositionChangedEventArgs
    {
        public Vector3 OldPosition { get; private set; }
        public Vector3 NewPosition { get; private set; }
        public PositionChangedEventArgs(Vector3 oldPosition, Vector3 newPosition)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }
    }

    /// <summary>
    /// Immutable snapshot; its constructor is internal, and GetCurrentState creates it while
    /// SetState applies it.
    /// </summary>
    class CameraState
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
