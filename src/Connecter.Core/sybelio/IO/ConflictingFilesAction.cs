/*
 * Choices for a file-path conflict: overwrite, skip, stop, or create a new file.
 */
namespace sybelio.IO
{
    public enum ConflictingFilesAction
    {
        Overwrite,
        SkipFile,
        Stop,
        CreateNewFile
    }
}
