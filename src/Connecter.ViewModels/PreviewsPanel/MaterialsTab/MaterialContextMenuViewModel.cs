
/*
 * Builds the context menu for a single material, wiring Cut, Copy, Rename and Delete to that
 * material view model's own methods in that priority order.
 */
namespace Connecter.ViewModels.PreviewsPanel.MaterialsTab
{
	internal class MaterialContextMenuViewModel : CommonContextMenuViewModel
	{
		public MaterialContextMenuViewModel(MaterialViewModel materialViewModel) : base(
			new ViewModelCommand("Cut", materialViewModel.Cut, orderingPriority: 1),
			new ViewModelCommand("Copy", materialViewModel.Copy, orderingPriority: 2),
			new ViewModelCommand("Rename", materialViewModel.Rename, orderingPriority: 3),
			new ViewModelCommand("Delete material", materialViewModel.Delete, orderingPriority: 4))
		{
		}
	}
}
