/*
 * Property-name constants equal to IPbrTextureSlot member names, for comparing PropertyChanged
 * names.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public static class PbrTextureSlotProperties
    {
        public const string IsActive = "IsActive";

        public const string TextureSource = "TextureSource";
    }
}
