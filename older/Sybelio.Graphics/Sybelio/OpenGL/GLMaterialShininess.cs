/*
 * Stores a shininess exponent and a strength factor; their product, Value, is the single float
 * that GLMaterial sends to GL as shininess.
 */
namespace Sybelio.OpenGL
{
    public class GLMaterialShininess
	{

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
