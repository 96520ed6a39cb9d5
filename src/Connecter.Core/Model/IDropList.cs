/*
 * Describes what a drop holds: flags for each kind of content, then the file paths, directories
 * and archive entries themselves.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IDropList
    {
        bool ContainsFiles { get; }
        bool ContainsSingleFile { get; }
        bool ContainsDirectories { get; }
        bool ContainsArchiveEntries { get; }
        IEnumerable<FilePath> FilePaths { get; }
        IEnumerable<DirectoryPath> Directories { get; }
        ArchiveEntriesList ArchiveEntries { get; }
    }
}
