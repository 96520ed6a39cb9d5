/*
 * Contract for a scene light with type, colors, intensity, attenuation, direction and transform.
 * Position has no setter, so a light is moved with ChangePosition, MoveForward, MoveBackward or
 * Rotate, and GetState and SetState capture and apply a LightState.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface ILight
    {
        #region Properties
        LightType LightType { get; }
        OpenTK.Graphics.Color4 ColorDiffuse { get; set; }
        OpenTK.Graphics.Color4 ColorSpecular { get; set; }
        OpenTK.Graphics.Color4 ColorAmbient { get; set; }
        OpenTK.Vector3 Position { get; }
        OpenTK.Vector3 Direction { get; set; }
        OpenTK.Matrix4 LocalToWorldMatrix { get; set; }
        bool IsLockedToCamera { get; set; }
        float Intensity { get; set; }
        float Attenuation { get; set; }
        #endregion

        #region Events
        event EventHandler<PositionChangedEventArgs> PositionChanged;
        #endregion

        #region Methods
        LightState GetState();
        void SetState(LightState state);
        void MoveForward(double delta);
        void MoveBackward(double delta);
        /// <summary>
        /// One overload turns about a named OpenTK axis and the other about any vector; both take a
        /// Sybelio Angle rather than a raw number.
        /// </summary>
        void Rotate(OpenTK.Axis axis, Sybelio.Graphics.Angle angle);
        void Rotate(OpenTK.Vector3 axis, Sybelio.Graphics.Angle angle);
        void ChangePosition(OpenTK.Vector3 newPosition);
        #endregion
    }
}
