/*
 * Declares a scene light with OpenTK colours for its diffuse, specular and ambient terms, plus
 * constant, linear and quadratic attenuation factors and a direction. Its position has no setter,
 * so it changes through ChangePosition, the movement calls or rotation, and each change is
 * reported through PositionChanged.
 */
using System;
using Connecter.Model;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Model.ModelsVisualizer
{
    interface ILight
    {
        LightType LightType { get; }
        Color4 ColorDiffuse { get; set; }
        Color4 ColorSpecular { get; set; }
        Color4 ColorAmbient { get; set; }

        Vector3 Position { get; }
        Vector3 Direction { get; set; }

        float AttenuationConstant { get; set; }
        float AttenuationLinear { get; set; }
        float AttenuationQuadratic { get; set; }

        event EventHandler<Connecter.Model.PositionChangedEventArgs> PositionChanged;

        void MoveForward(double delta);
        void MoveBackward(double delta);
        void Rotate(Axis axis, Angle angle);
        void Rotate(Vector3 axis, Angle angle);
        void ChangePosition(Vector3 newPosition);
    }
}
