/*
 * Kinds of external reference, with Other as the zero default.
 */
namespace Connecter.Model
{
    public enum ExternalReferenceType
    {
        Other,
        Bitmap,
        XRef,
        ExternalLink
    }
}
