/*
 * Holds per-asset-type totals (all, missing, found) and the asset file paths, as a read-only
 * result. AssetTypeStatsBuilder is filled in step by step and turned into that result by Build;
 * Emtpy is a shared instance with zero counts and no paths. The counts are not checked against
 * each other or against the path list.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    public class AssetTypeStats
    {
        public static readonly AssetTypeStats Emtpy = new AssetTypeStats(0, 0, 0, Enumerable.Empty<FilePath>());

        public int AssetsCount { get; private set; }
        public int MissingAssetsCount { get; private set; }
        public int FoundAssetsCount { get; private set; }
        public IEnumerable<FilePath> AssetFilePaths { get; private set; }

        public AssetTypeStats(int assetsCount, int missingAssetsCount, int foundAssetsCount, IEnumerable<FilePath> assetFilePaths)
        {
            AssetsCount = assetsCount;
            MissingAssetsCount = missingAssetsCount;
            FoundAssetsCount = foundAssetsCount;
            AssetFilePaths = assetFilePaths;
        }
    }

    public class AssetTypeStatsBuilder
    {
        public int AssetsCount { get; set; }
        public int MissingAssetsCount { get; set; }
        public int FoundAssetsCount { get; set; }
        public List<FilePath> AssetFilePaths { get; private set; }

        public AssetTypeStatsBuilder()
        {
            AssetFilePaths = new List<FilePath>();
        }

        /// <summary>
        /// The built stats get the builder's own list, not a copy, so paths added to the builder
        /// after Build also show up in the result.
        /// </summary>
        public AssetTypeStats Build()
        {
            return new AssetTypeStats(AssetsCount, MissingAssetsCount, FoundAssetsCount, AssetFilePaths);
        }
    }
}
