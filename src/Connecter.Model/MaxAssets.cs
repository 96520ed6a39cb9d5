// Written for the build: the asset references of one 3ds Max (or material library) file as
// MaxAssetsHelper and MaxAssetsManager hold them; no part has these types. Each reference wraps the
// reader's AssetMetaData, is marked dirty when its path changes and is written back by the helper.
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using sybelio.IO;
using Sybelio.FileFormats.Max;

namespace Connecter.Model.Assets
{
    internal static class MaxAssetMetadataFactory
    {
        public static MaxAssetMetadataDetails CreateDetails(AssetMetaData assetMetadata)
        {
            return new MaxAssetMetadataDetails(assetMetadata.Guid, new MaxAssetType(assetMetadata.Type), assetMetadata.FileName, assetMetadata.IsRenderOutput);
        }
    }

    internal class MaxAssetMetadata : IMaxAssetMetadata
    {
        private readonly MaxAssets mAssets;
        private MaxAssetMetadataDetails mDetails;

        /// <summary>
        /// The path is read at once, so a reference whose path is not a valid file path fails here.
        /// </summary>
        public MaxAssetMetadata(MaxAssets assets, AssetMetaData assetMetadata)
        {
            mAssets = assets;
            AssetMetadata = assetMetadata;
            mDetails = MaxAssetMetadataFactory.CreateDetails(assetMetadata);
        }

        public AssetMetaData AssetMetadata { get; private set; }

        /// <summary>
        /// Set when the path changed since the file was read or last written.
        /// </summary>
        public bool IsDirty { get; set; }

        public IMaxAssets Assets => mAssets;
        public FilePath ContainigFilePath => mAssets.ContainigFilePath;
        public Guid Guid => mDetails.Guid;
        public MaxAssetType Type => mDetails.Type;
        public string Path => mDetails.Path;
        public FileName FileName => mDetails.FileName;
        public DirectoryPath DirectoryPath => mDetails.DirectoryPath;
        public bool IsRenderOutput => mDetails.IsRenderOutput;

        public void ChangeFilePath(FilePath filePath)
        {
            ChangePath(filePath.FullPath);
        }

        /// <summary>
        /// Keeps the folder; a reference stripped to its name stays a bare name.
        /// </summary>
        public void ChangeFileName(FileName fileName)
        {
            ChangePath(DirectoryPath.IsNullOrEmpty() ? fileName.Value : DirectoryPath.GetFilePath(fileName).FullPath);
        }

        public void ChangeDirectoryPath(DirectoryPath directoryPath)
        {
            ChangePath(directoryPath.GetFilePath(FileName).FullPath);
        }

        private void ChangePath(string newPath)
        {
            AssetMetadata.ChangeFullPath(newPath);
            mDetails = MaxAssetMetadataFactory.CreateDetails(AssetMetadata);
            IsDirty = true;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    internal class MaxAssets : IMaxAssets
    {
        private readonly object mLock = new object();
        private List<IMaxAssetMetadata> mAssetsMetadata = new List<IMaxAssetMetadata>();

        private MaxAssets(FilePath containingFilePath, FileIdentity maxFileIdentity)
        {
            ContainigFilePath = containingFilePath;
            MaxFileIdentity = maxFileIdentity;
        }

        public FilePath ContainigFilePath { get; private set; }

        /// <summary>
        /// The identity (size and write time, with a hash once one was needed) the file had when
        /// it was read or last written; an update is refused when the file no longer has it.
        /// </summary>
        public FileIdentity MaxFileIdentity { get; set; }

        public IEnumerable<IMaxAssetMetadata> AssetsMetadata
        {
            get { lock (mLock) return mAssetsMetadata.ToArray(); }
        }

        /// <summary>
        /// The references read from the file at filePath, whose info (taken after reading) gives
        /// the identity; a reference that cannot be taken in is reported with its path and error.
        /// </summary>
        public static MaxAssetsCreationResult FromFileInfo(FilePath filePath, IFileInfo fileInfo, IEnumerable<AssetMetaData> assetsMetadata)
        {
            var assets = new MaxAssets(filePath, new FileIdentity(fileInfo.Length, fileInfo.LastWriteTime, string.Empty));
            var failed = new List<MaxAssetCreationFailure>();
            foreach (var assetMetadata in assetsMetadata)
            {
                try
                {
                    assets.mAssetsMetadata.Add(new MaxAssetMetadata(assets, assetMetadata));
                }
                catch (Exception ex)
                {
                    failed.Add(new MaxAssetCreationFailure(assetMetadata.FileName, ex));
                }
            }

            return new MaxAssetsCreationResult(assets, failed);
        }

        public void Remove(IEnumerable<IMaxAssetMetadata> assetsMetadata)
        {
            var toRemove = new HashSet<IMaxAssetMetadata>(assetsMetadata);
            lock (mLock)
                mAssetsMetadata = mAssetsMetadata.Where(m => !toRemove.Contains(m)).ToList();
        }
    }

    internal class MaxAssetsCreationResult
    {
        public MaxAssetsCreationResult(MaxAssets maxAssets, IEnumerable<MaxAssetCreationFailure> failedResults)
        {
            MaxAssets = maxAssets;
            FailedResults = failedResults.ToArray();
        }

        public MaxAssets MaxAssets { get; private set; }

        public IEnumerable<MaxAssetCreationFailure> FailedResults { get; private set; }
    }

    internal class MaxAssetCreationFailure
    {
        public MaxAssetCreationFailure(string assetPath, Exception exception)
        {
            AssetPath = assetPath;
            Exception = exception;
        }

        public string AssetPath { get; private set; }

        public Exception Exception { get; private set; }
    }
}
