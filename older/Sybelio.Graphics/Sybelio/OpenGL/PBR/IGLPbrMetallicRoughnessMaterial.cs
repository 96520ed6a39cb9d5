/*
 * A metallic-roughness material view with one texture property per slot, from ambient occlusion
 * through to opacity.
 */
namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrMetallicRoughnessMaterial: IGLPbrMaterial {
        GlTexture2D AoMap { get; }
        GlTexture2D BaseColor { get; }
        GlTexture2D NormalMap { get; }
        GlTexture2D MetallicMap { get; }
        GlTexture2D RoughnessMap { get; }
        GlTexture2D DepthMap { get; }
        GlTexture2D OpacityMap { get; }
    }
}
