/*
 * Bulk helpers over external file view models. They collect assets and asset metadata, invert the
 * file-to-asset links into an asset-to-files map and apply metadata changes one item at a time.
 * Case-insensitive tests of asset type names sit alongside them.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.Model;

    internal static class ExternalFileViewModelExtensions
    {
        internal static IEnumerable<IMaxAssets> GetAllAssets(this IEnumerable<ExternalFileViewModel> vms)
        {
            // A set, so an asset shared by several view models appears only once in the result.
            var result = new HashSet<IMaxAssets>();

            foreach (var vm in vms)
            {
                result.AddRange(vm.Assets);
            }

            return result;
        }

        /// <summary>
        /// Unlike GetAllAssets, this keeps duplicates, and ToArray runs the query immediately so
        /// the result does not follow later changes to the view models' metadata lists.
        /// </summary>
        internal static IEnumerable<IMaxAssetMetadata> GetAllAssetsMetadata(this IEnumerable<ExternalFileViewModel> vms)
            => vms.SelectMany(vm => vm.AssetsMetadata).ToArray();

        /// <summary>
        /// Inverts the links: for A with assets X and Y and B with X, the result maps X to [A, B]
        /// and Y to [A]. A view model that lists the same asset twice is added to that list twice.
        /// </summary>
        internal static Dictionary<IMaxAssets, List<ExternalFileViewModel>> ToDictionary(this IEnumerable<ExternalFileViewModel> vms)
        {
            var result = new Dictionary<IMaxAssets, List<ExternalFileViewModel>>();
            foreach (var vm in vms)
            {
                foreach (var asset in vm.Assets)
                {
                    List<ExternalFileViewModel> value = null;
                    if (result.TryGetValue(asset, out value) == false)
                    {
                        value = new List<ExternalFileViewModel>();
                        result.Add(asset, value);
                    }

                    value.Add(vm);
                }                
            }

            return result;
        }

        /// <summary>
        /// Adds each item through AddAssetMetadata in input order; the remove and move helpers
        /// below follow the same per-item pattern.
        /// </summary>
        internal static void AddAssetsMetadata(this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
        {
            foreach (var meta in assetsMeta)
            {
                vm.AddAssetMetadata(meta);
            }
        }
        
        internal static void RemoveAssetsMetadata(this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
        {
            foreach (var meta in assetsMeta)
            {
                vm.RemoveAssetMetadata(meta);
            }
        }

        internal static void MoveToExpandList(this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
        {
            foreach (var meta in assetsMeta)
            {
                vm.MoveToExpandList(meta);
            }
        }

        /// <summary>
        /// Comparisons ignore case, so Bitmap and BITMAP both match; a null type returns false.
        /// </summary>
        internal static bool IsBitmapAsset(this string type) => string.Equals(type, "bitmap", StringComparison.OrdinalIgnoreCase);
        internal static bool IsXrefAsset(this string type) => string.Equals(type, "xref", StringComparison.OrdinalIgnoreCase);
        internal static bool IsOtherAsset(this string type) => string.Equals(type, "other", StringComparison.OrdinalIgnoreCase);
        internal static bool IsExternalLinkAsset(this string type) => string.Equals(type, "externallink", StringComparison.OrdinalIgnoreCase);
    }
}
