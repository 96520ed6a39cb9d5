using System.Collections.Generic;
using System.Linq;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// What SBSARFileReader.GetOutputImages renders: the material, the square output size, an
    /// optional preset, the pixel format and workflow asked of the native library, the generation
    /// options (which also decide the processor cores used), the input values to apply, and
    /// whether the input values after rendering (e.g. those a preset set) come back.
    /// </summary>
    public class GetOutputImagesParams
    {
        public SBSMaterialMetadata Material { get; private set; }
        public SBSImageSize Size { get; private set; }
        public SBSMaterialPreset Preset { get; set; }
        public SBSPixelFormat ImageFormat { get; set; }
        public SBSWorkflowType RequestedWorkflowType { get; set; }
        public SBSImageGenerationOptions ImageOptions { get; set; }
        public IEnumerable<SBSMaterialInput> Inputs { get; set; }
        public bool ReturnModifiedInputs { get; set; }

        /// <summary>
        /// 8-bit RGBA images, the material's own workflow, no preset and no inputs.
        /// </summary>
        public GetOutputImagesParams(SBSMaterialMetadata material, SBSImageSize size)
            : this(material, size, null, SBSPixelFormat.RGBA8, SBSWorkflowType.None, SBSImageGenerationOptions.None)
        {
        }

        public GetOutputImagesParams(SBSMaterialMetadata material, SBSImageSize size, SBSMaterialPreset preset, SBSPixelFormat imageFormat, SBSWorkflowType requestedWorkflowType, SBSImageGenerationOptions imageOptions)
        {
            Material = material;
            Size = size;
            Preset = preset;
            ImageFormat = imageFormat;
            RequestedWorkflowType = requestedWorkflowType;
            ImageOptions = imageOptions;
            Inputs = Enumerable.Empty<SBSMaterialInput>();
        }
    }

    /// <summary>
    /// The rendered images and, when ReturnModifiedInputs was asked, the material's inputs with the
    /// values they had after rendering (empty otherwise).
    /// </summary>
    public class GetOutputImagesResult
    {
        public IEnumerable<SBSOutputImage> Images { get; private set; }
        public IEnumerable<SBSMaterialInputMetadata> Inputs { get; private set; }

        public GetOutputImagesResult(IEnumerable<SBSOutputImage> images, IEnumerable<SBSMaterialInputMetadata> inputs)
        {
            Images = images;
            Inputs = inputs;
        }
    }
}
