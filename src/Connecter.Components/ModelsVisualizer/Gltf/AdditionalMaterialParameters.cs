/*
 * Key names for extra material parameters; nameof makes every value the same text as its member
 * name.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class AdditionalMaterialParameters
    {
        public const string MetallicFactor = nameof(MetallicFactor);
        public const string BaseColorFactor = nameof(BaseColorFactor);

        /// <summary>
        /// The value is "RoughtnessFactor", spelled as the member; renaming any member here changes
        /// its key string, so code comparing against the old text stops matching.
        /// </summary>
        public const string RoughtnessFactor = nameof(RoughtnessFactor);

        public const string SpecularFactor = nameof(SpecularFactor);
        public const string DiffuseFactor = nameof(DiffuseFactor);
        public const string GlossinessFactor = nameof(GlossinessFactor);

        public const string TextureSettings = nameof(TextureSettings);

        public const string AlphaModeSettings = nameof(AlphaModeSettings);

        public const string IsDoubleSided = nameof(IsDoubleSided);

        public const string ClearCoatSettings = nameof(ClearCoatSettings);
    }
}
