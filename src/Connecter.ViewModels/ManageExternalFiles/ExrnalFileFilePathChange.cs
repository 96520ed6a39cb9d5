/*
 * Two undoable edits to an asset's metadata location: one replaces the whole file path, the other
 * only the directory. Each constructor reads the old values from the metadata, so it holds
 * whatever the asset had at construction time, before Apply runs. ApplyOn builds the change,
 * applies it at once and returns it, so the caller can keep it for a later Revert.
 */
using Connecter.Model;
using Connecter.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal class ExrnalFileFilePathChange : ExternalFileChange
    {
        public static ExrnalFileFilePathChange ApplyOn(IMaxAssetMetadata assetMetadata, FilePath newFilePath)
        {
            var fileNameChange = new ExrnalFileFilePathChange(assetMetadata, newFilePath);
            fileNameChange.Apply();
            return fileNameChange;
        }

        public FileName OldFileName { get; private set; }
        public DirectoryPath OldDirectoryPath { get; private set; }

        public FilePath NewFilePath { get; private set; }

        /// <summary>
        /// The old name and directory are read here, not in Apply. A change built after the asset
        /// was already moved would therefore record the new location as its "old" one.
        /// </summary>
        public ExrnalFileFilePathChange(IMaxAssetMetadata assetMetadata, FilePath newFilePath) 
            : base(assetMetadata)
        {
            NewFilePath = newFilePath;
            OldDirectoryPath = assetMetadata.DirectoryPath;
            OldFileName = assetMetadata.FileName;
        }

        public override void Apply()
        {
            AssetMetadata.ChangeFilePath(NewFilePath);
        }

        public override void Revert()
        {
            // The old path is kept as separate name and directory parts, so reverting takes two
            // calls instead of one ChangeFilePath.
            AssetMetadata.ChangeFileName(OldFileName);
            AssetMetadata.ChangeDirectoryPath(OldDirectoryPath);
        }
    }

    internal class ExrnalFileDirectoryPathChange : ExternalFileChange
    {
        public static ExrnalFileDirectoryPathChange ApplyOn(IMaxAssetMetadata assetMetadata, DirectoryPath newDirectoryPath)
        {
            var fileNameChange = new ExrnalFileDirectoryPathChange(assetMetadata, newDirectoryPath);
            fileNameChange.Apply();
            return fileNameChange;
        }

        public DirectoryPath OldDirectoryPath { get; private set; }

        public DirectoryPath NewDirectoryPath { get; private set; }

        public ExrnalFileDirectoryPathChange(IMaxAssetMetadata assetMetadata, DirectoryPath newDirectoryPath) 
            : base(assetMetadata)
        {
            NewDirectoryPath = newDirectoryPath;
            // Only the directory is captured, because Apply leaves the file name untouched.
            OldDirectoryPath = assetMetadata.DirectoryPath;
        }

        public override void Apply()
        {
            AssetMetadata.ChangeDirectoryPath(NewDirectoryPath);
        }

        public override void Revert()
        {
            AssetMetadata.ChangeDirectoryPath(OldDirectoryPath);
        }
    }
}
