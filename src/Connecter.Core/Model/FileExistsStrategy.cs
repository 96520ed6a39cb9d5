/*
 * Strategy when a target file exists: overwrite it or keep both files.
 */
namespace Connecter.Model
{
    public enum FileExistsStrategy
    {
        OverwriteIfExists,
        CopyButKeepBothFiles
    }
}
