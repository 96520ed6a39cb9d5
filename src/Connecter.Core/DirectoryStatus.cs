/*
 * Result of checking a directory: unset, found, missing from the file system, or not accessible.
 */
namespace Connecter
{
    public enum DirectoryStatus
    {
        None,
        Found,
        MissingFromFS,
        NotAccessible
    }
}
