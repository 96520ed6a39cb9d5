/*
 * Helpers over external-file view models that gather their distinct asset groups and metadata,
 * turn the view-model-to-assets relation into a lookup from asset group to view models, and apply
 * a batch of metadata add, remove or move calls to one view model. The updater below uses
 * GetAllAssets to choose what to send for update and ToDictionary to find which view models a
 * failed result touches.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal static class ExternalFileViewModelExtensions
    {
        internal static IEnumerable<IMaxAssets> GetAllAssets(this IEnumerable<ExternalFileViewModel> vms)
        {
            // A set is used so that an asset group referenced by several view models is returned
            // once, by the set's equality. Input order is not kept.
            var result = new HashSet<IMaxAssets>();
            foreach (var vm in vms)
            {
                result.AddRange(vm.Assets);
            }
            return result;
        }

        internal static IEnumerable<IMaxAssetMetadata> GetAllAssetsMetadata(this IEnumerable<ExternalFileViewModel> vms)
        {
            // ToArray takes a snapshot, so later metadata changes on the view models do not alter
            // the returned sequence. Unlike GetAllAssets, this does not remove duplicates.
            return vms.SelectMany(vm => vm.AssetsMetadata).ToArray();
        }
        
        /// <summary>
        /// Inverts the relation. For example, view model A with assets X and Y and view model B
        /// with X give X→[A, B] and Y→[A]. A view model is appended once for each entry in its
        /// Assets, so a repeated entry adds it twice to that list.
        /// </summary>
        internal static Dictionary<IMaxAssets, List<ExternalFileViewModel>> ToDictionary(this IEnumerable<ExternalFileViewModel> vms)
        {
            var dictionary = new Dictionary<IMaxAssets, List<ExternalFileViewModel>>();
            
            foreach (var vm in vms)
            {
                foreach (var assets in vm.Assets)
                {
                    List<ExternalFileViewModel> list = null;
                    if (!dictionary.TryGetValue(assets, out list))
                    {
                        list = new List<ExternalFileViewModel>();
                        dictionary.Add(assets, list);
                    }
                    list.Add(vm);
                }
            }

            return dictionary;
        }

        internal static void AddAssetsMetadata(
			this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
		{
			foreach (var metadata in assetsMeta)
			{
				vm.AddAssetMetadata(metadata);
			}
		}

		internal static void RemoveAssetsMetadata(
			this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
		{
			foreach (var metadata in assetsMeta)
			{
				vm.RemoveAssetMetadata(metadata);
			}
		}

		/// <summary>
		/// Each metadata item is handed, in order, to the view model's single-item
		/// MoveToExpandList.
		/// </summary>
		internal static void MoveToExpandList(
			this ExternalFileViewModel vm, IEnumerable<IMaxAssetMetadata> assetsMeta)
		{
			foreach (var metadata in assetsMeta)
			{
				vm.MoveToExpandList(metadata);
			}
		}
    }
}
