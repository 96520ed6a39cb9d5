/*
 * Builds the materials tab's background menu, where Refresh forces the tab view to redraw and
 * Paste places buffered cut or copied materials into the current asset.
 */
using Connecter.ViewModels.PreviewsPanel.MaterialsTab;

namespace Connecter.ViewModels.PreviewsPanel.MaterialsTab
{
	internal class MaterialsTabContextMenuViewModel : CommonContextMenuViewModel
	{
		public MaterialsTabContextMenuViewModel(MaterialsTabViewModel materialsTabViewModel) : base(
			new ViewModelCommand(
				"Refresh", () => materialsTabViewModel.ForceRefreshView(), orderingPriority: 1),
			new PasteMaterialsViewModelCommand(materialsTabViewModel, orderingPriority: 2))
		{
		}
	}
}
