/*
 * Records single edits to an asset's file name, file path or directory path so they can be applied
 * and later undone. Each change reads the asset's current values in its constructor, before
 * anything is altered, and keeps them as the target for Revert. ApplyOn builds a change, applies
 * it at once and returns it so the caller can revert it later. A change must therefore be
 * constructed before the asset is edited, or the captured old values would already be the new
 * ones.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using Connecter.IO;
    using Connecter.Model;

    /// <summary>
    /// Holds the asset that every subclass edits; subclasses implement Apply and Revert as opposite
    /// edits on AssetMetadata.
    /// </summary>
    internal abstract class ExternalFileChange
    {
        public ExternalFileChange(IMaxAssetMetadata assetMetadata)
        {
            AssetMetadata = assetMetadata;
        }

        public abstract void Apply();

        public abstract void Revert();

        public IMaxAssetMetadata AssetMetadata { get; private set; }
    }

    internal class ExrnalFileFileNameChange : ExternalFileChange
    {
        public static ExrnalFileFileNameChange ApplyOn(IMaxAssetMetadata assetMetadata, FileName newFileName)
        {
            var change = new ExrnalFileFileNameChange(assetMetadata, newFileName);
            change.Apply();

            return change;
        }

        public ExrnalFileFileNameChange(IMaxAssetMetadata assetMetadata, FileName newFileName)
            : base(assetMetadata)
        {
            NewFileName = newFileName;
            // Read here, before Apply runs, so Revert restores the name the asset had when the
            // change was built.
            OldFileName =  assetMetadata.FileName;
        }

        public FileName OldFileName { get; private set; }

        public FileName NewFileName { get; private set; }

        public override void Apply()
        {
            AssetMetadata.ChangeFileName(NewFileName);
        }

        public override void Revert()
        {
            AssetMetadata.ChangeFileName(OldFileName);
        }
    }

    internal class ExrnalFileFilePathChange : ExternalFileChange
    {
        public static ExrnalFileFilePathChange ApplyOn(IMaxAssetMetadata assetMetadata, FilePath newFilePath)
        {
            var change = new ExrnalFileFilePathChange(assetMetadata, newFilePath);
            change.Apply();

            return change;
        }

        public ExrnalFileFilePathChange(IMaxAssetMetadata assetMetadata, FilePath newFilePath)
            : base(assetMetadata)
        {
            NewFilePath = newFilePath;
            // Both directory and file name are captured because a path change can alter either
            // one; Revert restores them as two separate edits rather than as one path.
            OldDirectoryPath = assetMetadata.DirectoryPath;
            OldFileName = assetMetadata.FileName;
        }

        public FileName OldFileName { get; private set; }

        public DirectoryPath OldDirectoryPath { get; private set; }

        public FilePath NewFilePath { get; private set; }

        public override void Apply()
        {
            AssetMetadata.ChangeFilePath(NewFilePath);
        }

        public override void Revert()
        {
            // Name first, then directory: the old location is rebuilt from the two captured parts.
            AssetMetadata.ChangeFileName(OldFileName);
            AssetMetadata.ChangeDirectoryPath(OldDirectoryPath);
        }
    }

    internal class ExrnalFileDirectoryPathChange : ExternalFileChange
    {
        public static ExrnalFileDirectoryPathChange ApplyOn(IMaxAssetMetadata assetMetadata, DirectoryPath newDirectoryPath)
        {
            var change = new ExrnalFileDirectoryPathChange(assetMetadata, newDirectoryPath);
            change.Apply();

            return change;
        }

        public ExrnalFileDirectoryPathChange(IMaxAssetMetadata assetMetadata, DirectoryPath newDirectoryPath)
            : base(assetMetadata)
        {
            NewDirectoryPath = newDirectoryPath;
            OldDirectoryPath = assetMetadata.DirectoryPath;
        }

        public DirectoryPath OldDirectoryPath { get; private set; }

        public DirectoryPath NewDirectoryPath { get; private set; }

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
