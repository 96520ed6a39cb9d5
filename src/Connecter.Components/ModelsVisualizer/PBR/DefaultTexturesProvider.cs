/*
 * Maps the visualizer's slot type to the OpenGL PBR slot type and returns the library's default
 * texture for it. The explicit interface member and the static Instance expose the same lookup
 * through IDefaultTextureProvider.
 */
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class DefaultTexturesProvider : IDefaultTextureProvider
    {
        public static readonly IDefaultTextureProvider Instance = new DefaultTexturesProvider();

        public static GlTexture2D GetDefaultTexture(Connecter.PbrTextureSlotType slotType)
        {
            return GLPbrMaterialDefaultTexturesProvider.GetDefaultTexture(slotType.ToGLPbrSlotType());
        }

        GlTexture2D IDefaultTextureProvider.GetDefaultTexture(Connecter.PbrTextureSlotType slotType)
        {
            return GetDefaultTexture(slotType);
        }
    }
}
