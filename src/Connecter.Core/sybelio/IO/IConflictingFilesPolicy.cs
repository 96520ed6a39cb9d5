/*
 * Chooses a ConflictingFilesAction for a given conflicting file path.
 */
using Connecter.IO;

namespace sybelio.IO
{
    public interface IConflictingFilesPolicy
    {
        ConflictingFilesAction Resolve(FilePath filePath);
    }
}
