/*
 * A specular-glossiness material view: diffuse, specular and glossiness maps alongside normal,
 * ambient occlusion, depth and opacity maps.
 */
namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrSpecularGlossinessMaterial : IGLPbrMaterial {
        GlTexture2D AoMap { get; }
        GlTexture2D Diffuse { get; }
        GlTexture2D NormalMap { get; }
        GlTexture2D SpecularMap { get; }
        GlTexture2D GlossinessMap { get; }
        GlTexture2D DepthMap { get; }
        GlTexture2D OpacityMap { get; }
    }
}
