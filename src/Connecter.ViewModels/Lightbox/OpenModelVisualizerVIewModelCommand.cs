/*
 * Lightbox command that opens the interactive model visualizer. For an item context it passes the
 * item, and for a file context it passes the file path. Web product contexts and any other type
 * are never supported and do nothing when executed. Availability is asked of the visualizer
 * presenter service. For files it checks only the extension.
 */
using Connecter.Components.ModelsVisualizer;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Lightbox
{
    internal class OpenModelVisualizerVIewModelCommand : LightboxItemsCommandBase
    {
        private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;
        public OpenModelVisualizerVIewModelCommand(LightboxViewModel lightboxViewModel, IModelsVisualizerPresenterService modelsVisualizerPresenterService) 
            : base("Interactive Preview", IconConfigurations.InteractivePreview, lightboxViewModel)
        {
            this.mModelsVisualizerPresenterService = modelsVisualizerPresenterService;
        }

        protected override void ExecuteCommand()
        {
            // The context is read at execution time, so the type seen here may differ from the one
            // SupportsContext saw.
            var selectedContext = mLightboxViewModel.Context;
            switch (selectedContext.Type)
            {
                case LightboxContextType.Item:
                    this.mModelsVisualizerPresenterService.Visualize(selectedContext.Item);
                    break;
                case LightboxContextType.File:
                    this.mModelsVisualizerPresenterService.Visualize(selectedContext.FileData.FilePath);
                    break;
                case LightboxContextType.WebProduct:
                default:
                    break;
            }
        }

        protected override bool SupportsContext(LightboxContext context)
        {
            switch (context.Type)
            {
                case LightboxContextType.Item:
                    return mModelsVisualizerPresenterService.CanVisualize(context.Item);
                case LightboxContextType.File:
                    // A file is judged by its extension alone, so a file whose extension is
                    // supported is offered even if its content cannot be shown.
                    return mModelsVisualizerPresenterService.CanVisualize(context.FileData.FilePath.FileExtension);
                case LightboxContextType.WebProduct:
                default:
                    return false;
            }
        }
    }
}
