/*
 * Collects the settings for generating images from a Substance material and converts them into
 * GetOutputImagesParams for a given material. Size, workflow type and image options are fixed at
 * construction. The preset, the inputs and the ReturnModifiedInputs flag can still be changed
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance {
    internal class SBSARMaterialLoadParams {
        public SBSImageSize Size {
            get;
            private set;
        }

        public SBSWorkflowType WorkflowType {
            get;
            private set;
        }

        public SBSImageGenerationOptions ImageGenerationOptions {
            get;
            private set;
        }

        public SBSMaterialPresetInfo Preset {
            get;
            set;
        }

        public IEnumerable<SBSMaterialInput> Inputs {
            get;
            set;
        }

        public bool ReturnModifiedInputs {
            get;
            set;
        }

        public SBSARMaterialLoadParams(SBSImageSize size, SBSWorkflowType workflowType, SBSImageGenerationOptions imageGenerationOptions) {
            Size = size;
            WorkflowType = workflowType;
            ImageGenerationOptions = imageGenerationOptions;
            // Inputs starts as an empty sequence, so ToGetOutputImagesParams never passes null
            // unless a caller assigns it.
            Inputs = Enumerable.Empty<SBSMaterialInput>();
        }

        public SBSARMaterialLoadParams(SBSImageSize size, SBSWorkflowType workflowType, SBSImageGenerationOptions imageGenerationOptions, SBSMaterialPresetInfo presetInfo) : this(size, workflowType, imageGenerationOptions) {
            Preset = presetInfo;
        }

        public GetOutputImagesParams ToGetOutputImagesParams(SBSMaterialMetadata material) {
            // The initializer sets RequestedWorkflowType, ImageOptions, Inputs and
            // ReturnModifiedInputs from this object after the constructor runs; the pixel format
            // passed is always RGBA8.
            var getImagesParams = new GetOutputImagesParams(material, Size, null, SBSPixelFormat.RGBA8, SBSWorkflowType.SpecularGlossiness, SBSImageGenerationOptions.None) {
                RequestedWorkflowType = WorkflowType,
                ImageOptions = ImageGenerationOptions,
                Inputs = Inputs,
                ReturnModifiedInputs = ReturnModifiedInputs
            };

            // A preset is attached only when one was given, and it is rebuilt for this material
            // from the preset's label alone.
            if (Preset != null) {
                getImagesParams.Preset = new SBSMaterialPreset(material, Preset.Label);
            }
            
            return getImagesParams;
        }
    }
}
