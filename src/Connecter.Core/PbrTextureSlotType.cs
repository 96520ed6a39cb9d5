/*
 * Texture slot of a PBR material; Unknown is first, so an unset value reads as Unknown.
 */
namespace Connecter
{
    public enum PbrTextureSlotType
    {
        Unknown,
        Diffuse,
        BaseColor,
        Specular,
        Normal,
        Height,
        Opacity,
        Glossiness,
        Roughness,
        Metallic,
        AmbientOcclusion,
        Emissive,
        MetallicRoughness,
        SpecularGlossiness
    }
}
