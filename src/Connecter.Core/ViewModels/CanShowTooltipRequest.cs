/*
 * Pairs a gallery item view model, fixed at construction, with a CanShow flag that anyone may set
 * and that starts false.
 */
namespace Connecter.ViewModels
{
	public class CanShowTooltipRequest
	{
		public IGalleryItemViewModel ViewModel
		{
			get;
			private set;
		}
		public bool CanShow
		{
			get;
			set;
		}

		public CanShowTooltipRequest( IGalleryItemViewModel viewModel )
		{
			this.ViewModel = viewModel;
		}
	}
}
