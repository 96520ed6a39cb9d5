/*
 * Encoded image formats: none, JPEG or PNG; None is the enum's default value.
 */
namespace Connecter
{
    public enum EncodedImageFormat
    {
        None,
        Jpg,
        Png
    }
}
