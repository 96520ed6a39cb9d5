using System;
using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// One entry of an archive file: the archive's path and the entry's full name inside it.
    /// </summary>
    public sealed class ArchiveEntryPath : IEquatable<ArchiveEntryPath>
    {
        public FilePath ArchiveFilePath { get; private set; }

        /// <summary>
        /// Full name of the entry inside the archive (as ZipArchiveEntry.FullName).
        /// </summary>
        public string FullName { get; private set; }

        public ArchiveEntryPath(FilePath archiveFilePath, string entryFullName)
        {
            ArchiveFilePath = archiveFilePath;
            FullName = entryFullName ?? string.Empty;
        }

        /// <summary>
        /// Last segment of the entry's full name (entries use '/' or '\' as separator).
        /// </summary>
        public FileName FileName
        {
            get
            {
                string name = FullName.TrimEnd('/', '\\');
                int index = name.LastIndexOfAny(new[] { '/', '\\' });
                return FileName.Create(index >= 0 ? name.Substring(index + 1) : name);
            }
        }

        public FileExtension FileExtension => FileName.Extension;

        public bool Equals(ArchiveEntryPath other)
        {
            return other != null && Equals(ArchiveFilePath, other.ArchiveFilePath) && string.Equals(FullName, other.FullName);
        }

        public override bool Equals(object obj) => Equals(obj as ArchiveEntryPath);

        public override int GetHashCode()
        {
            return ((ArchiveFilePath?.GetHashCode() ?? 0) * 397) ^ FullName.GetHashCode();
        }

        public override string ToString() => ArchiveFilePath + "|" + FullName;
    }
}
