/*
 * Describes texture sampling: minification and magnification filters and wrap modes for the S and
 * T axes. The enum values match the numeric codes glTF stores.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfSamplerMetadata : GltfMetadataBase
    {
        public enum MagFilterEnum
        {
            NEAREST = 9728,
            LINEAR = 9729
        }

        public enum MinFilterEnum
        {
            NEAREST = 9728,
            LINEAR = 9729,
            NEAREST_MIPMAP_NEAREST = 9984,
            LINEAR_MIPMAP_NEAREST = 9985,
            NEAREST_MIPMAP_LINEAR = 9986,
            LINEAR_MIPMAP_LINEAR = 9987
        }

        public enum WrapSEnum
        {
            REPEAT = 10497,
            CLAMP_TO_EDGE = 33071,
            MIRRORED_REPEAT = 33648
        }

        public enum WrapTEnum
        {
            REPEAT = 10497,
            CLAMP_TO_EDGE = 33071,
            MIRRORED_REPEAT = 33648
        }
        /// <summary>
        /// Nullable, so an absent filter stays null rather than taking a default member.
        /// </summary>
        public MinFilterEnum? MinFilter { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Not nullable: if it is never set it holds 0, which matches none of the listed members;
        /// the same applies to WrapS.
        /// </summary>
        public WrapTEnum WrapT { get; set; }
        public MagFilterEnum? MagFilter { get; set; }
        public WrapSEnum WrapS { get; set; }

    }
}
