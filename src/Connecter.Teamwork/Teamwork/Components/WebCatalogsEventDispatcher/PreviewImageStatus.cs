/*
 * Whether a preview image was found, missing, or not readable.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum PreviewImageStatus
    {
        Found,
        Missing,
        NotReadable
    }
}
