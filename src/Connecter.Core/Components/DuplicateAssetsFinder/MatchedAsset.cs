using System.Collections.Generic;
using Connecter.Model;
using Connecter.IO;

/// <summary>
/// MatchedAsset represents the asset which matched one or more required criteria for grouping.
/// </summary>
namespace Connecter.Components.DuplicateAssetsFinder
{
    /// <summary>
    /// Holds a path and its criteria; criteria may be null, which DuplicateAssetsMatch treats as no
    /// match.
    /// </summary>
    public class MatchedAsset
    {
        public FilePath AssetPath { get; set; }

        public IEnumerable<MatchCriteria> MatchCriterias { get; set; }

        public MatchedAsset(FilePath assetPath, IEnumerable<MatchCriteria> matchCriterias)
        {
            AssetPath = assetPath;
            MatchCriterias = matchCriterias;
        }
    }
}
