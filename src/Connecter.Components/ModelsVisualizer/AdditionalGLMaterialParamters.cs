/*
 * Extension methods that keep a material's opacity as a float under the key "Opacity" in the
 * material's additional parameters.
 */
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    public static class AdditionalGLMaterialParamters
    {
        public const string Opacity = nameof(Opacity);


        public static bool HasOpacityParameter(this IMaterial material)
        {
            return material.AdditionalParameters.Contains(Opacity);
        }

        public static float GetOpacity(this IMaterial material)
        {
            return material.AdditionalParameters.Get<float>(Opacity);
        }

        public static void SetOpacity(this IMaterial material, float opacity)
        {
            material.AdditionalParameters.AddOrUpdate(Opacity, opacity);
        }


        /// <summary>
        /// This reads through GetOpacity, so use it where HasOpacityParameter holds. Exactly 1.0
        /// gives false, and 0.5 gives true.
        /// </summary>
        public static bool HasOpacityLessThanOne(this IMaterial material)
        {
            return material.GetOpacity() < 1.0f;
        }
    }
}
