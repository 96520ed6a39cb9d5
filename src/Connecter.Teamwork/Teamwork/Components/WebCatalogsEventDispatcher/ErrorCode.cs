/*
 * Public error codes; None, value zero, is the default.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    public enum ErrorCode
    {
        None,
        Other,
        UnexpectedError,
        MissingPreview,
        PreviewNotReadable
    }
}
