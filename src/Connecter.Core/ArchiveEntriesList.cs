using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// Chosen entries of one archive file (dragged, dropped or extracted together).
    /// </summary>
    [Serializable]
    public sealed class ArchiveEntriesList
    {
        /// <summary>
        /// Path of the archive the entries belong to.
        /// </summary>
        public FilePath ArhiveFilePath { get; private set; }

        public IEnumerable<ArchiveEntryPath> EntryPaths { get; private set; }

        public ArchiveEntriesList(FilePath archiveFilePath, IEnumerable<string> entryFullNames)
        {
            ArhiveFilePath = archiveFilePath;
            EntryPaths = entryFullNames.Select(n => new ArchiveEntryPath(archiveFilePath, n)).ToArray();
        }
    }
}
