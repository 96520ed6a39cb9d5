/*
 * A domain event that carries the tab view model and the preview newly selected in it; both are
 * set once in the constructor and are read-only afterwards.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel {
	internal class PreviewsPanelTabImageSelectionChanged : IDomainEvent {
		public IPreviewInfo SelectedPreview { get; private set; }
		public IPreviewsPanelTabViewModel TabViewModel { get; private set; }

		public PreviewsPanelTabImageSelectionChanged(IPreviewsPanelTabViewModel tabViewModel, IPreviewInfo selectedImage) {
			SelectedPreview = selectedImage;
			TabViewModel = tabViewModel;
		}
	}
}
