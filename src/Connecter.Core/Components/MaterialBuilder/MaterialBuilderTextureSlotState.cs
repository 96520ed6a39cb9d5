/*
 * Holds one PBR texture slot's state for the material builder: its slot type, its texture source,
 * and flags for having a texture, being active, being inspected and being tied to a PBR slot. The
 * constructor is the only place that sets these values.
 */
namespace Connecter.Components.MaterialBuilder
{
    public class MaterialBuilderTextureSlotState
    {
        public PbrTextureSlotType SlotType { get; private set; }
        public bool HasTexture { get; private set; }
        public bool IsActive { get; private set; }
        public bool InspectTexture { get; private set; }
        public bool IsAssociatedWithPbrSlot { get; private set; }
        public TextureSource TextureSource { get; private set; }

        public MaterialBuilderTextureSlotState(PbrTextureSlotType slotType, TextureSource textureSource, bool isActive,
            bool hasTexture, bool inspectTexture, bool isAssociatedWithPbrSlot)
        {
            SlotType = slotType;
            IsActive = isActive;
            HasTexture = hasTexture;
            InspectTexture = inspectTexture;
            TextureSource = textureSource;
            IsAssociatedWithPbrSlot = isAssociatedWithPbrSlot;
        }
    }
}
