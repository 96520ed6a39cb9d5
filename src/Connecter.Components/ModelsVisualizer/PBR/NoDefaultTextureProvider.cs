/*
 * Implements IDefaultTextureProvider by returning null for every slot type, for callers that
 * should get no fallback texture.
 */
using Sybelio.OpenGL;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class NoDefaultTextureProvider : IDefaultTextureProvider
    {
        public static readonly NoDefaultTextureProvider Instance = new NoDefaultTextureProvider();

        public GlTexture2D GetDefaultTexture(Connecter.PbrTextureSlotType slotType)
        {
            return null;
        }
    }
}
