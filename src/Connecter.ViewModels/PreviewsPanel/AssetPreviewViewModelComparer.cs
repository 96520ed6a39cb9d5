/*
 * Sorts previews by AssetOrderingPriority, then by Index; with equal priorities, index 0 comes
 * before index 3.
 */
using System.Collections;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class AssetPreviewViewModelComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			var xPreviewViewModel = (AssetPreviewViewModel)x;
			var yPreviewViewModel = (AssetPreviewViewModel)y;
			int assetOrderPriorityDiff = xPreviewViewModel.AssetOrderingPriority - yPreviewViewModel.AssetOrderingPriority;
			if (assetOrderPriorityDiff != 0) return assetOrderPriorityDiff;
			return xPreviewViewModel.Index - yPreviewViewModel.Index;
		}
	}
}
