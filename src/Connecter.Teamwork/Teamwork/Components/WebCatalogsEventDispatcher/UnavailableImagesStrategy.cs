/*
 * How to treat unavailable images: no strategy, fail, or replace the image.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum UnavailableImagesStrategy
    {
        None,

        Fail,

        ReplaceImage
    }
}
