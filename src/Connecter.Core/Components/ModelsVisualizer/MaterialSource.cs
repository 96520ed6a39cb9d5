using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Where a material is loaded from; only the member matching <see cref="Type"/> is filled in.
    /// </summary>
    public sealed class MaterialSource
    {
        public static readonly MaterialSource None = new MaterialSource(MaterialSourceType.None);

        public MaterialSourceType Type { get; private set; }

        public FilePath FilePath { get; private set; }

        public DirectoryPath DirectoryPath { get; private set; }

        public IEnumerable<FilePath> TextureFilePaths { get; private set; }

        public ArchiveEntriesList ArchiveEntriesList { get; private set; }

        private MaterialSource(MaterialSourceType type)
        {
            Type = type;
        }

        public static MaterialSource FromFilePath(FilePath filePath) => new MaterialSource(MaterialSourceType.FilePath) { FilePath = filePath };

        public static MaterialSource FromDirectoryPath(DirectoryPath directoryPath) => new MaterialSource(MaterialSourceType.DirectoryPath) { DirectoryPath = directoryPath };

        public static MaterialSource FromTextureFilePath(IEnumerable<FilePath> textureFilePaths) => new MaterialSource(MaterialSourceType.TextureFilePaths) { TextureFilePaths = textureFilePaths.ToArray() };

        public static MaterialSource FromArchiveEntriesList(ArchiveEntriesList archiveEntriesList) => new MaterialSource(MaterialSourceType.ArchiveEntriesList) { ArchiveEntriesList = archiveEntriesList };

        /// <summary>
        /// The same texture-files source without the files of the given names; other sources are
        /// returned as they are.
        /// </summary>
        public MaterialSource WithoutTextureFiles(IEnumerable<FileName> fileNames)
        {
            if (Type != MaterialSourceType.TextureFilePaths || fileNames == null)
            {
                return this;
            }

            var names = fileNames.ToArray();
            return FromTextureFilePath(TextureFilePaths.Where(p => !names.Contains(p.FileName)));
        }
    }

    public static class MaterialSourceExtensions
    {
        public static bool IsNullOrNone(this MaterialSource source) => source == null || source.Type == MaterialSourceType.None;

        public static bool IsNotNullOrNone(this MaterialSource source) => !source.IsNullOrNone();

        public static bool IsTextureFilePaths(this MaterialSource source) => source != null && source.Type == MaterialSourceType.TextureFilePaths;
    }
}
