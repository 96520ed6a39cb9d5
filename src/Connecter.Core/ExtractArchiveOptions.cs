/*
 * Declares archive extraction choices with implicit values 0, 1 and 2.
 */
namespace Connecter
{
    public enum ExtractArchiveOptions
    {
        None,
        ExtractToRootDirectory,
        WithLongPath
    }
}
