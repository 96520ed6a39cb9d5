/*
 * Keeps a perspective camera as a position plus a unit direction and up vector. The side vectors
 * and the view, projection and local-to-world matrices are derived from these on each read. The
 * Direction and Up setters each rebuild the other vector, while LookAt and the constructor write
 * the fields directly, and LookAt also re-orthogonalizes the pair. Moves go through the Position
 * setter and raise PositionChanged; LookAt and SetState raise TransformChanged. A stack of
 * snapshots lets callers push the orientation and position and later restore them, with or without
 * popping.
 */
using System;
using System.Collections.Generic;
using Connecter.Components.ModelsVisualizer;
using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components
{
    class CameraGL : ICamera
    {
        /// <summary>
        /// Snapshots from PushState; the top one is read by RestoreState and removed by
        /// RestoreAndPopState or PopState.
        /// </summary>
        readonly Stack<CameraState> mStates = new Stack<CameraState>();

        public int SavedStatesCount
        {
            get { return mStates.Count; }
        }

        public float ClipPlaneFar { get; set; }
        public float ClipPlaneNear { get; set; }
        
        private float mFieldOfView;

        /// <summary>
        /// The setter takes degrees and stores the half-angle in radians, so 45 becomes 45 × 0.5 ×
        /// π/180 ≈ 0.3927. The getter returns that stored radian half-angle, which ProjectionMatrix
        /// doubles back to the full angle.
        /// </summary>
        public float FieldOfview
        {
            get
            {
                return mFieldOfView;
            }
            set
            {
                var theta = value * 0.5f * 0.017453292f;
                mFieldOfView = theta;
            }
        }
        /// <summary>
        /// Taken from Viewport on every read rather than cached, so the projection follows the
        /// viewport the camera holds.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                return Viewport.AspectRatio;
            }
        }

        private Vector3 mPosition;

        public Vector3 Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                // Equal assignments return early, so PositionChanged fires only on a real change;
                // TransformChanged is not raised here.
                if (mPosition == value)
                    return;
                
                var oldPosition = mPosition;
                mPosition = value;
                OnPositionChaned(oldPosition, value);
            }
        }

        private Vector3 mDirection;

        public Vector3 Direction
        {
            get
            {
                return mDirection;
            }
            set
            {
                // Up is rebuilt from the new direction so the two stay perpendicular; no event is
                // raised.
                mDirection  = value.Normalized();

                RecalculateUp();
            }
        }

        private Vector3 mUp;

        public Vector3 Up
        {
            get
            {
                return mUp;
            }
            set
            {
                // The given up wins: it is kept (normalized), and direction is rebuilt from it
                // through Left.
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
        public Vector3 Right
        {
            get
            {
                // Cross(Up, Direction); with the default up +Y and direction −Z this gives (−1, 0,
                // 0).
                var right = Vector3.Cross(Up, Direction);
                right.Normalize();
                return right;
            }
        }


        /// <summary>
        /// Cross(Up, −Direction), the opposite of Right; for the defaults it is (1, 0, 0).
        /// </summary>
        public Vector3 Left
        {
            get
            {
                var left = Vector3.Cross(Up, -Direction);
                left.Normalize();
                return left;
            }
        }

        public Matrix4 WorldToCameraMatrix
        {
            get
            {
                // Built by inverting CameraToWorldMatrix on each read.
                var m = CameraToWorldMatrix;
                m.Invert();
                return m;
            }
        }

        public Matrix4 CameraToWorldMatrix
        {
            get
            {
                var direction = -Direction;
                direction.Normalize();
                // Rows are the camera's basis in world space with the translation in the last row,
                // the row-vector layout OpenTK uses; the third axis is −Direction, so the camera
                // looks down its local −Z.
                return new Matrix4(
                    Left.X,Left.Y,Left.Z,0,
                    Up.X, Up.Y, Up.Z, 0,
                    direction.X, direction.Y, direction.Z, 0 ,
                    Position.X, Position.Y, Position.Z, 1);
            }
        }

        public Matrix4 ProjectionMatrix
        {
            get
            { 
                // FieldOfview holds the half-angle, so it is doubled. OpenTK throws unless the full
                // angle is in (0, π] and ClipPlaneNear is positive and below ClipPlaneFar.
                return Matrix4.CreatePerspectiveFieldOfView(FieldOfview * 2f,
                    AspectRatio, ClipPlaneNear, ClipPlaneFar);
            }
        }

        public Matrix4 LocalToWorldMatrix
        {
            get
            {
                // Same row layout as CameraToWorldMatrix, but with Right and +Direction as the
                // first and third rows.
                return new Matrix4(                    
                    Right.X, Right.Y, Right.Z, 0, 
                    Up.X, Up.Y, Up.Z, 0,    
                    Direction.X, Direction.Y, Direction.Z, 0,
                    Position.X, Position.Y, Position.Z, 1);
            }
        }

        public Viewport Viewport { get; private set; }

        public event EventHandler TransformChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        
        public CameraGL(Viewport viewport)
        {
            Viewport = viewport;
            FieldOfview = 45;
            ClipPlaneNear = 1.0f;
            ClipPlaneFar = 40.0f;
            // Written to the fields so neither setter rebuilds the other and no event fires; up +Y
            // and direction −Z are already perpendicular.
            mUp = Vector3.UnitY;
            mDirection = -Vector3.UnitZ;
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
        /// Scales v by delta narrowed to float and adds the result through the Position setter, so
        /// PositionChanged fires. For example, Direction (0,0,−1) with delta 2 moves the camera by
        /// (0,0,−2); the Move* helpers differ only in the vector they pass.
        /// </summary>
        public void Move(Vector3 v, double delta)
        {
            var movement = v * (float)delta;
            Position += movement;
        }

        /// <summary>
        /// Points the camera at target and re-orthogonalizes: right comes from the current up
        /// crossed with the new direction, and up from direction crossed with that right, so the
        /// old up only decides which side is up. The fields are set directly to skip the setters'
        /// rebuilds, and TransformChanged is raised once at the end.
        /// </summary>
        public void LookAt(Vector3 target)
        {

            var direction = target - Position;
            direction.Normalize();

            var tmpRight = Vector3.Cross(Up, direction);
            tmpRight.Normalize();

            var tmpUp = Vector3.Cross(direction, tmpRight);
            tmpUp.Normalize();

            mUp = tmpUp;
            mDirection = direction;

            OnTransformChanged();
        }

        /// <summary>
        /// Orbits about pivot: position is shifted into pivot-relative coordinates, rotated and
        /// shifted back, and Up is rotated through its setter. LookAt then re-aims at lookAtTarget
        /// and rebuilds the basis. Each of the three Position assignments raises PositionChanged
        /// when the value differs, so listeners also see the pivot-relative intermediate values.
        /// </summary>
        public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation)
        {
            Position = Position - pivot;
            Position = rotation * Position;
            Up = rotation * Up;
            Position = Position + pivot;
            LookAt(lookAtTarget);
        }

        /// <summary>
        /// Applies yaw about the given up axis first, then pitch about a side axis taken from the
        /// post-yaw WorldToCameraMatrix, so pitch follows the yawed orientation. Both angles go to
        /// Matrix3.CreateFromAxisAngle, which takes radians.
        /// </summary>
        public void Rotate(Vector3 pivot, Vector3 LookAtTarget, Vector3 up, double yaw, double pitch)
        {
            var rotation = Matrix3.CreateFromAxisAngle(up, (float)yaw);

            Rotate(pivot, LookAtTarget, rotation);

            var right = WorldToCameraMatrix.TransformDirectionOnlyRightHandedNotation(new Vector3(1,0,0));
            right.Normalize();

            rotation = Matrix3.CreateFromAxisAngle(right, (float)pitch);

            Rotate(pivot, LookAtTarget, rotation);
        }

        /// <summary>
        /// Same orbit pattern as the matrix overload, with RotateAroundAxis turning both the
        /// position and the up vector.
        /// </summary>
        public void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation,  double angle)
        {
            Position = Position - pivot;

            Position = Position.RotateAroundAxis(axisOfRotation, angle);
            Up = Up.RotateAroundAxis(axisOfRotation, angle);
            Position = Position + pivot;
            LookAt(lookAtTarget);

        }

        /// <summary>
        /// Reapplies the top snapshot and leaves it on the stack, so it can be restored again; does
        /// nothing when the stack is empty.
        /// </summary>
        public void RestoreState()
        {
            if (mStates.Count > 0)
            {
                var state = mStates.Peek();
                SetState(state);
            }
        }

        /// <summary>
        /// Like RestoreState, but removes the snapshot it applies.
        /// </summary>
        public void RestoreAndPopState()
        {
            if (mStates.Count > 0)
            {
                var state = mStates.Pop();
                SetState(state);
            }
        }

        public void PopState()
        {
            if (mStates.Count > 0)
                mStates.Pop();
        }

        public void PushState()
        {
            mStates.Push(GetCurrentState());
        }

        /// <summary>
        /// Captures up, direction and position only; the field of view, clip planes and viewport
        /// are not part of the snapshot.
        /// </summary>
        public CameraState GetCurrentState()
        {
            return new CameraState(Up.ToDTO(), Direction.ToDTO(), Position.ToDTO());
        }

        /// <summary>
        /// Order matters. Setting Up first rebuilds direction from the current one; setting
        /// Direction then rebuilds up from the saved direction and saved up, which returns the
        /// saved up when the two were perpendicular. Position raises PositionChanged if it moved,
        /// and TransformChanged is raised last.
        /// </summary>
        public void SetState(CameraState state)
        {
            Up = state.Up.ToVector3();
            Direction = state.Direction.ToVector3();
            Position = state.Position.ToVector3();

            OnTransformChanged();
        }

        /// <summary>
        /// The object initializer runs after the constructor's defaults and overwrites them.
        /// mFieldOfView is copied raw because the FieldOfview setter would halve and convert it
        /// again. Saved states and event subscribers are not carried over.
        /// </summary>
        public ICamera WithViewport(Viewport viewport)
        {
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

        /// <summary>
        /// Right is Cross(Up, Direction), so Cross(Direction, Right) is the part of the old up
        /// perpendicular to the direction, then normalized.
        /// </summary>
        private void RecalculateUp()
        {
            var right = Right;
            var up = Vector3.Cross(Direction, right);
            up.Normalize();
            mUp = up;
        }

        private void RecalculateDirection()
        {
            var left = Left;
            mDirection = Vector3.Cross(Up, left);
        }

        private void OnTransformChanged()
        {
            if (TransformChanged != null)
            {
                TransformChanged(this, EventArgs.Empty);
            }
        }

        private void OnPositionChaned(Vector3 oldPosition, Vector3 newPosition)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new PositionChangedEventArgs(oldPosition, newPosition));
            }
        }
    }

    class PositionChangedEventArgs
    {
        public Vector3 OldPosition { get; private set; }
        public Vector3 NewPosition { get; private set; }
        /// <summary>
        /// Computed on each read from the two stored positions.
        /// </summary>
        public Vector3 Delta { get { return NewPosition - OldPosition; } }

        public PositionChangedEventArgs(Vector3 oldPosition, Vector3 newPosition)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }
    }
}
