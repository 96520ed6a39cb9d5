namespace Connecter.ViewModels.MaterialBuilder
{
    internal static class TextureSlotOrderingPriorities
    {
        public static double Get(PbrTextureSlotType slotType)
        {
            // A lower value sorts earlier. The gaps between the values leave room to add new slots
            // in between. Any slot not listed here sorts last, after Height.
            switch (slotType)
            {
                case PbrTextureSlotType.BaseColor: return 1;
                case PbrTextureSlotType.Roughness: return 10;
                case PbrTextureSlotType.Normal: return 20;
                case PbrTextureSlotType.Metallic: return 30;
                case PbrTextureSlotType.Specular: return 40;
                case PbrTextureSlotType.Opacity: return 50;
                case PbrTextureSlotType.Emissive: return 60;
                case PbrTextureSlotType.AmbientOcclusion: return 80;
                case PbrTextureSlotType.Height: return 100;
                default: return double.MaxValue;
            }
        }
    }
}
