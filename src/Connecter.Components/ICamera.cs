using System;
using OpenTK;
using Sybelio.Graphics;
using Connecter.Components.ModelsVisualizer;

namespace Connecter.Components
{
    /// <summary>
    /// Camera contract for the model visualizers. Viewport has no setter, so a viewport change
    /// means swapping in the instance returned by WithViewport instead of changing this one.
    /// </summary>
    internal interface ICamera
    {
        #region Properties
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
        float AspectRatio { get; }

        Matrix4 WorldToCameraMatrix { get; }
        Matrix4 CameraToWorldMatrix { get; }
        Matrix4 ProjectionMatrix { get; }
        Matrix4 LocalToWorldMatrix { get; }
        int SavedStatesCount { get; }
        #endregion

        #region Events
        event EventHandler TransformChanged;
        event EventHandler<PositionChangedEventArgs> PositionChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Move distances are doubles, while the vectors they change are single-precision OpenTK
        /// types.
        /// </summary>
        void MoveLeft(double deltaX);

        void MoveRight(double deltaX);

        void MoveUp(double deltaY);

        void MoveDown(double deltaY);

        void MoveForward(double delta);

        void MoveBackward(double delta);

        void LookAt(Vector3 lookAtTarget);
        /// <summary>
        /// PushState, PopState, RestoreAndPopState and SavedStatesCount work on the same recorded
        /// states, so keep each push matched by a pop.
        /// </summary>
        void PushState();

        void PopState();

        /// <summary>
        /// Reset all recorded transformations, also reset any sizet viewport.
        /// </summary>
        void RestoreState();

        void RestoreAndPopState();

        /// <summary>
        /// GetCurrentState and SetState pass a whole CameraState, for saving and reapplying a view.
        /// </summary>
        CameraState GetCurrentState();
        void SetState(CameraState state);

        /// <summary>
        /// Rotate around the specified axis by the specified angle.
        /// </summary>
        /// <param name="pivot">The pivot.</param>
        /// <param name="lookAtTarget">The direction of the look vector.</param>
        /// <param name="rotation">The clock-wise rotation to apply.</param>
        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Matrix3 rotation);

        /// <summary>
        /// Rotate around the specified axis by the specified angle.
        /// </summary>
        /// <param name="pivot">The pivot.</param>
        /// <param name="lookAtTarget">The direction of the look vector.</param>
        /// <param name="axisOfRotation">The axis of rotation.</param>
        /// <param name="angle">The clock-wise angle in radians to apply.</param>
        void Rotate(Vector3 pivot, Vector3 lookAtTarget, Vector3 axisOfRotation, double angle);

        /// <summary>
        /// Rotate by the specified yaw and pitch.
        /// </summary>
        /// <param name="Pivot">The pivot.</param>
        /// <param name="LookAtTarget">The direction of the look vector.</param>
        /// <param name="up">The up vector.</param>
        /// <param name="yaw">The yaw.</param>
        /// <param name="pitch">The pitch.</param>
        void Rotate(Vector3 Pivot, Vector3 LookAtTarget, Vector3 up, double yaw, double pitch);

        /// <summary>
        /// Get a copy of this camera that uses another viewport.
        /// Use this method whenever the viewport changes since cameras
        /// cannot modify the viewport.
        /// </summary>
        /// <param name="viewport">The viewport to use for the returned 
        /// camera instance.</param>
        /// <returns>A new camera instance with the same paramters but 
        /// the new specified viewport.</returns>
        ICamera WithViewport(Viewport viewport);
        #endregion
    }
}
