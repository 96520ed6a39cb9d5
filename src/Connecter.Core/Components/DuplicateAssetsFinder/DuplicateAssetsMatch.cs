/*
 * Holds, for one asset, the set of other assets found to match it. A candidate is kept only if it
 * carries at least one match criterion. The set drops a candidate that is already held;
 * MatchedAsset does not override equality, so this means the same object.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.DuplicateAssetsFinder
{
    public class DuplicateAssetsMatch
    {
        private readonly HashSet<MatchedAsset> mMatchedAssets;

        public IBaseItem Asset { get; private set; }

        public IEnumerable<MatchedAsset> MatchedAssets
        {
            get { return mMatchedAssets; }
        }

        public bool HasMatches
        {
            get { return mMatchedAssets.Count > 0; }
        }

        /// <summary>
        /// Count is set by callers and is not tied to the size of the matched set.
        /// </summary>
        public int Count { get; set; }

        public DuplicateAssetsMatch(IBaseItem asset)
        {
            Asset = asset;
            mMatchedAssets = new HashSet<MatchedAsset>();
        }

        public bool AddDuplicateAsset(MatchedAsset matchedAsset)
        {
            // A candidate with null or empty criteria is not stored, yet still returns true, the
            // same result as a successful add.
            if (matchedAsset.MatchCriterias == null || matchedAsset.MatchCriterias.Count() == 0)
            {
                return true;
            }

            return mMatchedAssets.Add(matchedAsset);
        }
    }
}
