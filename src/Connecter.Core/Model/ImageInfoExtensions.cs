/*
 * Computes an ImageInfo's AspectRatio from its Width and Height through
 * AspectRatio.FromImageWidthAndHeight.
 */
namespace Connecter.Model
{
    public static class ImageInfoExtensions
    {
        public static AspectRatio GetAspectRatio(this ImageInfo imageInfo)
        {
            return AspectRatio.FromImageWidthAndHeight(imageInfo.Width, imageInfo.Height);
        }
    }
}
