using System.Windows;
using Connecter.Interactivity;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Drag source advisor for a material of the previews panel's materials tab: its data is the
    /// material's DragData, asked for when the drag starts, so it holds the selection of that
    /// moment (LazyDragSourceAdvisor's asks an IDataObjectProvider, which a material is not).
    /// </summary>
    class PreviewsPanelMaterialDragSourceAdvisor : LazyDragSourceAdvisor, IDragSourceAdvisor
    {
        DataObject IDragSourceAdvisor.DragData => ((IPreviewsPanelMaterialViewModel)DragSource.DataContext).DragData;

        protected override Freezable CreateInstanceCore()
        {
            return new PreviewsPanelMaterialDragSourceAdvisor();
        }
    }
}
