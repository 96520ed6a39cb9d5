/*
 * One material texture slot: its type, its texture, and whether it is empty.
 */
namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrTextureSlot {
        bool IsEmpty { get; }
        GlTexture2D Texture { get; }
        GLPbrTextureSlotType Type { get; }
    }
}
