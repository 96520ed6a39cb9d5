using System.IO;

namespace Connecter.IO
{
    /// <summary>
    /// Reads zip entry full names, which use '/' (some tools write '\') between folders and end
    /// directory entries with a separator, e.g. "models/chairs/" and "models/chairs/chair.max".
    /// </summary>
    public static class ZipArchiveService
    {
        private static readonly char[] mSeparators = { '/', '\\' };

        public static bool IsDirectory(string entryFullName)
        {
            return !string.IsNullOrEmpty(entryFullName) && entryFullName.IndexOfAny(mSeparators, entryFullName.Length - 1) >= 0;
        }

        /// <summary>
        /// True for an entry directly in the archive root: "a.txt" or "models/", not "models/a.txt".
        /// </summary>
        public static bool IsRootEntry(string entryFullName)
        {
            return TrimEnd(entryFullName).IndexOfAny(mSeparators) < 0;
        }

        /// <summary>
        /// The first folder of the entry ("models" for "models/chairs/chair.max"); empty for a file
        /// in the root.
        /// </summary>
        public static DirectoryName GetRootDirectoryName(string entryFullName)
        {
            var trimmed = TrimEnd(entryFullName);
            var separatorIndex = trimmed.IndexOfAny(mSeparators);
            if (separatorIndex < 0)
                return IsDirectory(entryFullName) ? DirectoryName.Create(trimmed) : DirectoryName.Empty;

            return DirectoryName.Create(trimmed.Substring(0, separatorIndex));
        }

        /// <summary>
        /// The last name of the entry as a folder name ("chairs" for "models/chairs/").
        /// </summary>
        public static DirectoryName GetFullNameAsDirectoryName(string entryFullName)
        {
            var trimmed = TrimEnd(entryFullName);
            return DirectoryName.Create(trimmed.Substring(trimmed.LastIndexOfAny(mSeparators) + 1));
        }

        /// <summary>
        /// The entry's path below the extraction folder with this system's separator and no
        /// trailing separator, e.g. "models\chairs\chair.max" on Windows.
        /// </summary>
        public static string GetFullNameAsFileSystemSubPath(string entryFullName)
        {
            return TrimEnd(entryFullName).Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string TrimEnd(string entryFullName)
        {
            return (entryFullName ?? string.Empty).TrimEnd(mSeparators);
        }
    }
}
