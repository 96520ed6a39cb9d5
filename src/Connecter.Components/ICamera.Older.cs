/*
 * Describes a camera bound to a viewport: a position with up and direction vectors, read-only
 * left, right and down vectors, field of view, clip planes and the matrices built from them. It
 * also covers movement, look-at and rotation operations, saving and restoring camera states, and
 * events that report transform and position changes.
 */
using System;
using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components
{
    internal interface ICamera
    {
        Viewport Viewport { get; }

        Vector3 Position { get; set; }
        Vector3 Up { get; set; }
        Vector3 Direction { get; set; }
        Vector3 Left { get; }
        Vector3 Right { get; }
        Vector3 Down { get; }
        float FieldOfview { get; set; }
        float ClipPlaneFar { get; set; }
        float ClipPlaneNear { get; set; }
        Matrix4 WorldToCameraMatrix { get; }
        Matrix4 CameraToWorldMatrix { get; }
        Matrix4 ProjectionMatrix { get; }
        Matrix4 LocalToWorldMatrix { get; }
        int SavedStatesCount { get; }
        event EventHandler TransformChanged;
        event EventHandler<PositionChangedEventArgs> PositionChanged;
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
        /// <summary>
        /// The three Rotate overloads take a pivot and a look-at target, and describe the turn as a
        /// matrix, as an axis with an angle, or as yaw and pitch about an up vector.
        /// </summary>
        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation);
        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation, double angle);
        void Rotate(Vector3 Pivot, Vector3 LookAtTarget, Vector3 up, double yaw, double pitch);
        /// <summary>
        /// Returns a camera for the given viewport; the contract leaves open whether that is this
        /// instance or a new one.
        /// </summary>
        ICamera WithViewport(Viewport viewport);
    }
}
