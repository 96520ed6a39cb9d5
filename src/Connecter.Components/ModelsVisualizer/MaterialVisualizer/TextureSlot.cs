/*
 * Pairs a fixed texture slot type with an editable map file path.
 */
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class TextureSlot : IPbrMaterialSlot
    {        
        public PbrTextureSlotType SlotType { get; private set; }

        public FilePath MapFilePath { get; set; }

        public TextureSlot(PbrTextureSlotType slotType)
	    {
            SlotType = slotType;
        }
    }
}
