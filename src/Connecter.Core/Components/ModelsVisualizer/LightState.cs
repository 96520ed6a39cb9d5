/*
 * Records one light's state: three colours, position, direction, a local-to-world matrix, three
 * attenuation terms and whether it is locked to the camera. Every value comes from the
 * constructor, behind private setters.
 */
using System.Windows.Media;

namespace Connecter.Components.ModelsVisualizer
{
    public class LightState
    {
        public Color ColorDiffuse { get; private set; }
        public Color ColorSpecular { get; private set; }
        public Color ColorAmbient { get; private set; }
        public Vector3DTO Position { get; private set; }
        public Vector3DTO Direction { get; private set; }
        public Matrix4DTO LocalToWorldMatrix { get; private set; }
        /// <summary>
        /// The three attenuation terms are stored exactly as given, and nothing in this class
        /// combines them into one falloff value.
        /// </summary>
        public float Attenuation { get; private set; }
        public float AttenuationLinear { get; private set; }
        public float AttenuationQuadratic { get; private set; }
        public bool IsLockedToCamera { get; private set; }

        public LightState(Color colorDiffuse, Color colorSpecular, Color colorAmbient, Vector3DTO position, Vector3DTO direction, Matrix4DTO localToWorldMatrix,
            float attenuation, float attenuationLinear, float attenuationQuadratic, bool isLockedToCamera)
        {
            ColorDiffuse = colorDiffuse;
            ColorSpecular = colorSpecular;
            ColorAmbient = colorAmbient;
            Position = position;
            Direction = direction;
            LocalToWorldMatrix = localToWorldMatrix;
            Attenuation = attenuation;
            AttenuationLinear = attenuationLinear;
            AttenuationQuadratic = attenuationQuadratic;
            IsLockedToCamera = isLockedToCamera;
        }
    }
}
