using Sybelio.OpenGL;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Returns a default GlTexture2D for a given PbrTextureSlotType.
    /// </summary>
    internal interface IDefaultTextureProvider
    {
        GlTexture2D GetDefaultTexture(Connecter.PbrTextureSlotType slotType);
    }
}
