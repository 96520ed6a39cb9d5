// Written for the build: the other part of MaxAssetsManager (its updates of the files' references),
// which no part holds; the helper of each file's extension writes the changed references back.
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.Assets;

namespace Connecter.Model
{
    partial class MaxAssetsManager
    {
        /// <summary>
        /// Writes the changed references of every file; a file that cannot be written gives a
        /// Failed result. Only the results the filter takes are returned.
        /// </summary>
        private IEnumerable<UpdateMaxAssetsResult> UpdateAssets(IEnumerable<IMaxAssets> assetsCollection, Func<UpdateMaxAssetsResult, bool> filter)
        {
            var results = new List<UpdateMaxAssetsResult>();
            foreach (var assets in assetsCollection)
            {
                try
                {
                    var helper = GetHelperForExension(assets.ContainigFilePath.FileExtension);
                    var updated = helper.UpdateAssets((MaxAssets)assets);
                    results.Add(UpdateMaxAssetsResult.Successful(assets, updated.Cast<IMaxAssetMetadata>().ToArray()));
                }
                catch (Exception ex)
                {
                    results.Add(UpdateMaxAssetsResult.Failed(assets, ex));
                }
            }

            return results.Where(filter).ToArray();
        }
    }
}
