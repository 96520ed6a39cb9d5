/*
 * Holds the fixed inputs for one zip extraction: archive path, destination directory, entry
 * filter, conflict policy and options. Each property is set once in the constructor, which checks
 * none of its arguments.
 */
using sybelio.IO;

namespace Connecter.IO
{
    public class ExtractZipToDirectoryWithPolicyActionParams
    {
        public FilePath FilePath { get; private set; }
        public DirectoryPath DirectoryPath { get; private set; }
        public IZipEntriesFilter Filter { get; private set; }
        public IConflictingFilesPolicy ConflictingFilesPolicy { get; private set; }
        /// <summary>
        /// ExtractToRootDirectory makes the extraction drop entry folders and keep only file names.
        /// </summary>
        public ExtractArchiveOptions Options { get; private set; }

        public ExtractZipToDirectoryWithPolicyActionParams(FilePath filePath, DirectoryPath directoryPath, IZipEntriesFilter filter, IConflictingFilesPolicy conflictingFilesPolicy, ExtractArchiveOptions options)
        {
            FilePath = filePath;
            DirectoryPath = directoryPath;
            Filter = filter;
            ConflictingFilesPolicy = conflictingFilesPolicy;
            Options = options;
        }
    }
}
