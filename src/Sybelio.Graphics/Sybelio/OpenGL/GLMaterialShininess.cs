/*
 * An immutable shininess setting whose effective Value is Shininess multiplied by
 * ShininessStrength, with strength defaulting to 1.
 */
namespace Sybelio.OpenGL
{
    public class GLMaterialShininess
    {
        /// <summary>
        /// For example, a shininess of 32 with a strength of 0.5 gives 16.
        /// </summary>
        public float Value { get { return Shininess * ShininessStrength; } }
        public float Shininess { get; private set; }
        public float ShininessStrength { get; private set; }

        public GLMaterialShininess(float shininess, float shininessStrength = 1f)
        {
            Shininess = shininess;
            ShininessStrength = shininessStrength;
        }
    }
}
