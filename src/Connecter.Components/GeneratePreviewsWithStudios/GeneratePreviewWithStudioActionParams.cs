/*
 * Bundles the item to preview, the rendering studio and the generation settings into one object,
 * so a preview-with-studio action can take all three as a single parameter.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.GeneratePreviewsWithStudios {
    class GeneratePreviewWithStudioActionParams {
        public IBaseItem Item {
            get;
            private set;
        }

        public IPreviewRenderingStudio RenderingStudio {
            get;
            private set;
        }

        public IPreviewWithStudioGenerationSettings Settings {
            get;
            private set;
        }

        /// <summary>
        /// Stores each argument as given, with no null check; the private setters are assigned only
        /// here, so the values stay fixed after construction.
        /// </summary>
        public GeneratePreviewWithStudioActionParams ( IBaseItem item, IPreviewRenderingStudio renderingStudio, IPreviewWithStudioGenerationSettings settings ) {
            Item = item;
            RenderingStudio = renderingStudio;
            Settings = settings;
        }
    }
}
