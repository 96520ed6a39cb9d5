/*
 * Ties a texture source to the PBR slot it fills. Three factories build the TextureSource from
 * encoded bitmap data with its format, from a file path, or from an in-memory bitmap, and then
 * attach the slot type. The constructor takes the source first and the slot second, the reverse of
 * the factories' order.
 */
using Connecter.IO;
using System.Windows.Media.Imaging;

namespace Connecter
{
    public class PbrTextureSlotSource
    {
        public static PbrTextureSlotSource FromBitmapData(PbrTextureSlotType slotType, byte[] data, FileExtension format)
        {
            return new PbrTextureSlotSource(TextureSource.FromBitmapData(data, format), slotType);
        }

        public static PbrTextureSlotSource FromFilePath(PbrTextureSlotType slotType, FilePath filePath)
        {
            return new PbrTextureSlotSource(new TextureSource(filePath), slotType);
        }

        public static PbrTextureSlotSource FromBitmap(PbrTextureSlotType slotType, BitmapSource bitmap)
        {
            return new PbrTextureSlotSource(TextureSource.FromBitmap(bitmap), slotType);
        }


        public TextureSource Source { get; private set; }
        public PbrTextureSlotType SlotType { get; private set; }

        public PbrTextureSlotSource(TextureSource source, PbrTextureSlotType slotType)
        {
            Source = source;
            SlotType = slotType;
        }
    }
}
