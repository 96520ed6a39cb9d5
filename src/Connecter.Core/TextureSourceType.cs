/*
 * Where a texture comes from: none, a file path, a bitmap, or bitmap data.
 */
namespace Connecter
{
    public enum TextureSourceType
    {
        None,
        FilePath,
        Bitmap,
        BitmapData
    }
}
