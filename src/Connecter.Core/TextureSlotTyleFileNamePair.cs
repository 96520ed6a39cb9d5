/*
 * Value object pairing a PBR texture slot type with a file name, compared on both members through
 * the EqualsCore and GetHashCodeCore overrides.
 */
using Connecter.IO;

namespace Connecter
{
    public class TextureSlotTyleFileNamePair : sybelio.ValueObject<TextureSlotTyleFileNamePair>
    {
        public PbrTextureSlotType SlotType { get; private set; }
        public FileName FileName { get; private set; }
        public TextureSlotTyleFileNamePair(PbrTextureSlotType slotType, FileName fileName)
        {
            SlotType = slotType;
            FileName = fileName;
        }



        protected override bool EqualsCore(TextureSlotTyleFileNamePair other)
        {
            return SlotType == other.SlotType && FileName == other.FileName;
        }

        protected override int GetHashCodeCore()
        {
            // Multiplication binds tighter than XOR, so the slot hash is scaled by 397 first. For
            // example, a slot hash of 2 and a name hash of 5 give 794 ^ 5 = 799.
            return SlotType.GetHashCode() * 397 ^ FileName.GetHashCode();
        }
    }
}
