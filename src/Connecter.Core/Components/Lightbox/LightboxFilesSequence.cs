/*
 * Builds a lightbox sequence over file entries, picks which entry starts as current, and carries a
 * flag for whether to try loading files as assets. The path-based constructors wrap each path in a
 * LightboxFileData that has no preview and find the current entry by its path. The entry-based
 * constructors pass the current entry straight to the base. Overloads that take no current item
 * start at the first element.
 */
using System.Collections.Immutable;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Lightbox
{
    public class LightboxFilesSequence : LightboxSequenceBase<LightboxFileData>
    {
        public LightboxFileData CurrentEntry => CurrentObject;

        public bool TryToLoadFilesAsAssets { get; private set; }

        /// <summary>
        /// First() throws on an empty array, so this overload needs at least one path.
        /// </summary>
        public LightboxFilesSequence(
            ImmutableArray<FilePath> filePaths,
            bool tryToLoadFilesAsAssets = false)
            : this(filePaths, filePaths.First(), tryToLoadFilesAsAssets)
        {
        }

        public LightboxFilesSequence(
            ImmutableArray<FilePath> filePaths,
            FilePath currentFilePath,
            bool tryToLoadFilesAsAssets = false)
            : base(
                filePaths.Select(p => new LightboxFileData(p)).ToImmutableArray())
        {
            // If no entry's path equals currentFilePath, FirstOrDefault returns null and
            // CurrentObject is set to null.
            CurrentObject = mObjects.FirstOrDefault(o => o.FilePath == currentFilePath);
            TryToLoadFilesAsAssets = tryToLoadFilesAsAssets;
        }

        public LightboxFilesSequence(
            ImmutableArray<LightboxFileData> entries,
            bool tryToLoadFilesAsAssets = false)
            : this(entries, entries.First(), tryToLoadFilesAsAssets)
        {
        }

        public LightboxFilesSequence(
            ImmutableArray<LightboxFileData> entries,
            LightboxFileData currentEntry,
            bool tryToLoadFilesAsAssets = false)
            : base(entries, currentEntry)
        {
            TryToLoadFilesAsAssets = tryToLoadFilesAsAssets;
        }
    }
}
