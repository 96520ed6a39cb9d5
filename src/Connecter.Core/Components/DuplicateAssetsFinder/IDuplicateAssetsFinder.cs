/*
 * Finds duplicate assets for the given settings, reporting progress as it goes, and returns them
 * as a list of groups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.DuplicateAssetsFinder
{
    public interface IDuplicateAssetsFinder
    {
        Task<List<DuplicateAssetsFinderResultsGroup>> FindDuplicateAssetsAsync(DuplicateAssetsFinderSettings settings, IDuplicateAssetsFinderProgress progress);
    }
}
