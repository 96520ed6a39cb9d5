/*
 * Declares a camera contract built on OpenTK vectors and matrices. It covers position and
 * orientation vectors, field of view and clip planes, the view matrices, relative movement,
 * look-at and rotation calls, and calls that push, pop and restore CameraState snapshots, counted
 * by SavedStatesCount. Position changes are raised through PositionChanged.
 */
using OpenTK;
using System;

namespace Connecter.Model
{
    interface ICamera
    {
        Vector3 Position { get; set; }
        Vector3 Up { get; set; }
        Vector3 Direction { get; set; }
        Vector3 Left { get; }
        Vector3 Right { get; }
        Vector3 Down { get; }
        float FieldOfview { get; set; }
        float ClipPlaneFar { get; set; }
        float ClipPlaneNear { get; set; }

        Matrix4 ViewMatrix { get; }
        Matrix4 WorldToCameraMatrix { get; }
        int SavedStatesCount { get; }

        void MoveLeft(double deltaX);
        void MoveRight(double deltaX);
        void MoveUp(double deltaY);
        void MoveDown(double deltaY);
        void MoveForward(double delta);
        void MoveBackward(double delta);

        void LookAt(Vector3 lookAtTarget);

        void PushState();

        void PopState();

        void RestoreState();

        void RestoreAndPopState();

        CameraState GetCurrentState();

        void SetState(CameraState mCameraState);

        void Rotate(Vector3 axisOfRotation, double angle);
        /// <summary>
        /// The Rotate overloads take an axis and angle, a ready rotation matrix about a pivot, an
        /// axis and angle about a pivot, or yaw and pitch about a pivot with an up vector.
        /// </summary>
        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation);

        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation, double angle);

        void Rotate(Vector3 Pivot,
                    Vector3 LookAtTarget,
                    Vector3 up,
                    double yaw,
                    double pitch);

        event EventHandler<PositionChangedEventArgs> PositionChanged;
    }
}
