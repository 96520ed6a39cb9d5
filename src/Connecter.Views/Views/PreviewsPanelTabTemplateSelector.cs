using System.Windows;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Picks the view of a previews panel tab by the interface its view model implements (the tab
    /// view models are internal to the view models' assembly); the templates are resources of the
    /// previews panel view, found from the element that shows the tab.
    /// </summary>
    internal class PreviewsPanelTabTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var key = GetTemplateKey(item);
            if (element == null || key == null)
            {
                return null;
            }
            return element.TryFindResource(key) as DataTemplate;
        }

        private static string GetTemplateKey(object item)
        {
            if (item is IPreviewsPanelFullSizePreviewViewModel)
                return "FullSizePreviewTabTemplate";
            if (item is IPreviewsPanel3DViewerViewModel)
                return "InteractivePreviewTabTemplate";
            if (item is IPreviewsPanelRevitFamilyParametersTabViewModel)
                return "RevitFamilyParametersTabTemplate";
            if (item is IStacksViewTabViewModel || item is IZipAssetsTabViewModel || item is IUAssetsPackageTabViewModel)
                return "AssetsTabTemplate";
            if (item is IPreviewsPanelGalleryTabViewModel)
                return "AssetGalleryTabTemplate";
            if (item is IPreviewsPanelMaterialsTabViewModel)
                return "MaterialsTabTemplate";
            if (item is IPreviewsPanelRevitFamiliesTabViewModel)
                return "RevitFamiliesTabTemplate";
            if (item is IPreviewsPanelExternalFIlesTabViewModel)
                return "ExternalFilesTabTemplate";
            if (item is IPreviewsPanelAssetsMetadataViewModel)
                return "AssetsMetadataTabTemplate";
            if (item is IInteractivePreviewParametersTabViewModel)
                return "InteractivePreviewParametersTabTemplate";
            return null;
        }
    }
}
