/*
 * Lists the PBR workflows, with None as zero, and the texture slot kinds that materials and
 * builders use to key their maps, with Unknown as zero.
 */
namespace Sybelio.OpenGL.PBR
{
    public enum GLPbrMaterialType
    {
        None = 0,
        MetallicRoughness = 1,
        SpecularGlossiness = 2
    }

    public enum GLPbrTextureSlotType
    {
        Unknown = 0,
        Diffuse = 1, BaseColor = 2, Specular=3,
        Normal=4, Bump = 5,
        Displacement = 6, Height = 7,
        Opacity = 8, Glossiness = 9, Roughness = 10, Metallic = 11, AmbientOcclusion = 12, Depth = 13
    }

}
