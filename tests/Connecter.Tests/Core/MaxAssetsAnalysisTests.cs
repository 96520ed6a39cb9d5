using System;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Xunit;

namespace Connecter.Tests.Core
{
    public class MaxAssetsAnalysisTests
    {
        private class AssetReference : IMaxAssetMetadata
        {
            public AssetReference(MaxAssetType type, string directory, string fileName)
            {
                Type = type;
                DirectoryPath = directory == null ? DirectoryPath.Empty : DirectoryPath.Create(directory);
                FileName = FileName.Create(fileName);
            }

            public Guid Guid { get; } = Guid.NewGuid();
            public MaxAssetType Type { get; }
            public string Path => null;
            public FileName FileName { get; }
            public DirectoryPath DirectoryPath { get; }
            public bool IsRenderOutput => false;
            public IMaxAssets Assets => null;
            public FilePath ContainigFilePath { get; } = FilePath.Create("/scenes/house.max");
            public void ChangeFilePath(FilePath filePath) { }
            public void ChangeFileName(FileName fileName) { }
            public void ChangeDirectoryPath(DirectoryPath directoryPath) { }
        }

        [Fact]
        public void Stats_count_each_kind_and_split_found_from_missing()
        {
            var foundBitmap = FilePath.Create("/maps/wood.jpg");
            var result = new AnalyzeMaxAssetsResult(new[]
            {
                new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.Bitmap, "/maps", "wood.jpg"), foundBitmap),
                new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.Bitmap, "/maps", "stone.jpg"), null),
                new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.XRef, "/scenes", "tree.max"), FilePath.Create("/scenes/tree.max")),
                new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.ExternalLink, "/links", "car.dwg"), null),
                new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.Other, "/proxies", "grass.vrmesh"), null),
            });

            var stats = result.AssetsStats;
            Assert.Equal(new[] { 2, 1, 1 }, new[] { stats.BitmapsCount, stats.MissingBitmapsCount, stats.FoundBitmapsCount });
            Assert.Equal(foundBitmap, Assert.Single(stats.BitmapStats.AssetFilePaths));
            Assert.Equal(1, stats.XrefsCount);
            // ExternalLink and Other are both proxies.
            Assert.Equal(2, stats.ProxiesCount);
            Assert.Equal(2, stats.ProxiesStats.MissingAssetsCount);
            Assert.Equal(5, result.MaxAssetMetadataInfoList.Count());
        }

        [Fact]
        public void A_stripped_reference_is_looked_for_beside_the_scene_and_a_full_one_where_it_points()
        {
            var stripped = new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.Bitmap, null, "wood.jpg"), null);
            var full = new MaxAssetMetadataInfo(new AssetReference(MaxAssetType.Bitmap, "/maps", "wood.jpg"), null);

            Assert.True(stripped.IsAssetPathStripped);
            Assert.Equal(FilePath.Create("/scenes/wood.jpg"), stripped.GetFilePathBasedOnSearchRules());
            Assert.False(full.IsAssetPathStripped);
            Assert.Equal(FilePath.Create("/maps/wood.jpg"), full.GetFilePathBasedOnSearchRules());
            // Not found on disk: no found path.
            Assert.Null(full.TryGetFilePathWhereAssetExistsInFS());
        }
    }
}
