/*
 * Splits asset data into a read-only details interface and a metadata interface that adds the
 * owning collection, the containing file path and mutators for parts of the path.
 */
using System;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IMaxAssetMetadataDetails
    {
        Guid Guid { get; }
        MaxAssetType Type { get; }
        string Path { get; }
        FileName FileName { get; }
        DirectoryPath DirectoryPath { get; }
        bool IsRenderOutput { get; }
    }

    public interface IMaxAssetMetadata : IMaxAssetMetadataDetails
    {
        IMaxAssets Assets { get; }
        FilePath ContainigFilePath { get; }

        /// <summary>
        /// The three mutators each change one part of the asset path: the whole file path, only the
        /// name, or only the directory.
        /// </summary>
        void ChangeFilePath(FilePath filePath);
        void ChangeFileName(FileName fileName);
        void ChangeDirectoryPath(DirectoryPath directoryPath);
    }
}
