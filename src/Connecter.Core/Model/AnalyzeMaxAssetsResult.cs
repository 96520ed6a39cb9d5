using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Model
{
    /// <summary>
    /// Result of IMaxAssetsManager.AnalyzeMaxAssetsAsync: one info per analyzed asset reference and
    /// the bitmap, xref and proxy counts built from them (written from the callers: item details,
    /// external files tab, external references supply, studio packaging).
    /// </summary>
    public class AnalyzeMaxAssetsResult
    {
        public IEnumerable<MaxAssetMetadataInfo> MaxAssetMetadataInfoList { get; private set; }

        public AssetsStats AssetsStats { get; private set; }

        public AnalyzeMaxAssetsResult(IEnumerable<MaxAssetMetadataInfo> maxAssetMetadataInfoList)
        {
            MaxAssetMetadataInfoList = maxAssetMetadataInfoList.ToArray();
            AssetsStats = new AssetsStats(
                BuildStats(MaxAssetMetadataInfoList.Where(i => i.MaxAssetMetadata.IsBitmapAsset())),
                BuildStats(MaxAssetMetadataInfoList.Where(i => i.MaxAssetMetadata.IsXrefAsset())),
                BuildStats(MaxAssetMetadataInfoList.Where(i => i.MaxAssetMetadata.Type.IsClassifiedAsProxy)));
        }

        /// <summary>
        /// Counts the references, the missing and the found ones; the paths are those of the found
        /// files.
        /// </summary>
        private static AssetTypeStats BuildStats(IEnumerable<MaxAssetMetadataInfo> infos)
        {
            var builder = new AssetTypeStatsBuilder();
            foreach (var info in infos)
            {
                builder.AssetsCount++;
                if (info.IsFound)
                {
                    builder.FoundAssetsCount++;
                    builder.AssetFilePaths.Add(info.TryGetFilePathWhereAssetExistsInFS());
                }
                else
                {
                    builder.MissingAssetsCount++;
                }
            }
            return builder.Build();
        }
    }

    /// <summary>
    /// Counts of a scene file's referenced assets by kind.
    /// </summary>
    public class AssetsStats
    {
        public AssetTypeStats BitmapStats { get; private set; }
        public AssetTypeStats XRefsStats { get; private set; }
        public AssetTypeStats ProxiesStats { get; private set; }

        public int BitmapsCount => BitmapStats.AssetsCount;
        public int MissingBitmapsCount => BitmapStats.MissingAssetsCount;
        public int FoundBitmapsCount => BitmapStats.FoundAssetsCount;
        public int XrefsCount => XRefsStats.AssetsCount;
        public int ProxiesCount => ProxiesStats.AssetsCount;

        public AssetsStats(AssetTypeStats bitmapStats, AssetTypeStats xrefsStats, AssetTypeStats proxiesStats)
        {
            BitmapStats = bitmapStats;
            XRefsStats = xrefsStats;
            ProxiesStats = proxiesStats;
        }
    }

    /// <summary>
    /// One analyzed asset reference: the reference itself and where the file was found on disk,
    /// if anywhere.
    /// </summary>
    public class MaxAssetMetadataInfo
    {
        private readonly FilePath mFilePathWhereAssetExistsInFS;

        public IMaxAssetMetadata MaxAssetMetadata { get; private set; }

        public bool IsFound => mFilePathWhereAssetExistsInFS.IsNotNullOrEmpty();

        /// <summary>
        /// The reference holds only a file name, no folder: the scene resolves it by its search
        /// rules (next to the scene file).
        /// </summary>
        public bool IsAssetPathStripped => MaxAssetMetadata.DirectoryPath.IsNullOrEmpty();

        public MaxAssetMetadataInfo(IMaxAssetMetadata maxAssetMetadata, FilePath filePathWhereAssetExistsInFS)
        {
            MaxAssetMetadata = maxAssetMetadata;
            mFilePathWhereAssetExistsInFS = filePathWhereAssetExistsInFS;
        }

        /// <summary>
        /// Null when the asset was not found.
        /// </summary>
        public FilePath TryGetFilePathWhereAssetExistsInFS()
        {
            return IsFound ? mFilePathWhereAssetExistsInFS : null;
        }

        /// <summary>
        /// The file the reference points at: a stripped reference is looked for beside the scene
        /// file, any other at its own folder. Null when the reference has no file name.
        /// </summary>
        public FilePath GetFilePathBasedOnSearchRules()
        {
            if (MaxAssetMetadata.FileName.IsNullOrEmpty())
            {
                return null;
            }

            return IsAssetPathStripped
                ? MaxAssetMetadata.ContainigFilePath.DirectoryPath.GetFilePath(MaxAssetMetadata.FileName)
                : MaxAssetMetadata.DirectoryPath.GetFilePath(MaxAssetMetadata.FileName);
        }
    }
}
