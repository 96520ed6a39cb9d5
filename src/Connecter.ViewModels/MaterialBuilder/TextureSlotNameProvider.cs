using System;

namespace Connecter.ViewModels.MaterialBuilder
{
    internal static class TextureSlotNameProvider
    {
        public static string GetSlotName(PbrTextureSlotType slotType)
        {
            // AmbientOcclusion is the only slot whose name differs from its enum member name; every other
            // value uses the enum name unchanged.
            if (slotType == PbrTextureSlotType.AmbientOcclusion) return "A.Occlusion";

            return Enum.GetName(typeof(PbrTextureSlotType), slotType);
        }
    }
}
