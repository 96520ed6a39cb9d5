namespace Connecter.ViewModels.MaterialBuilder
{
    internal static class TextureSlotOrderingPriorities
    {
        public static double Get(PbrTextureSlotType slotType)
        {
            // A lower value sorts earlier. The gaps between the values leave room to add new slots
            // in between. Any slot not listed here sorts last, after Displacement.
            switch (slotType)
            {
                case PbrTextureSlotType.BaseColor: return 1;
                case PbrTextureSlotType.Roughness: return 10;
                case PbrTextureSlotType.Normal: return 20;
                case PbrTextureSlotType.Metallic: return 30;
                case PbrTextureSlotType.Specular: return 40;
                case PbrTextureSlotType.Opacity: return 50;
                case PbrTextureSlotType.Emission: return 60;
                case PbrTextureSlotType.Bump: return 70;
                case PbrTextureSlotType.Occlusion: return 80;
                case PbrTextureSlotType.Displacement: return 100;
                default: return double.MaxValue;
            }
        }
    }
}
