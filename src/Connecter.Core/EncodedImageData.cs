/*
 * Pairs encoded image bytes with their encoding format, as ImageService.EncodeImage returns them.
 */
namespace Connecter
{
    public class EncodedImageData
    {
        public byte[] ImageData { get; private set; }
        public EncodedImageFormat Format { get; private set; }

        public EncodedImageData(byte[] imageData, EncodedImageFormat format)
        {
            ImageData = imageData;
            Format = format;
        }
    }
}
