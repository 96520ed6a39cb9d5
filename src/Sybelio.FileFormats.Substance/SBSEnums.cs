namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// Values are bit flags; IgnoreInputsAndPresets equals IgnoreInputs | IgnorePresets.
    /// Every flag is handed to the native library unchanged.
    /// </summary>
    public enum SBSMaterialOptions
    {
        None = 0b000,
        IgnoreInputs = 0b001,
        IgnoreOutputs = 0b010,
        IgnorePresets = 0b100,
        IgnoreInputsAndPresets = 0b101,
        GenerateIcon = 1 << 3,
        GenerateParamsMetadata = 1 << 4,
        IncludeAllValues = 1 << 5,
        DDSCompression = 1 << 6,
        DisableVerticalFlip = 1 << 7,
        DisableSegmentationProcessImageHSL = 1 << 8,
    }

    public  enum SubstanceIOType
    {
        Float = 0,
        Float2 = 1,
        Float3 = 2,
        Float4 = 3,
        Integer = 4,
        /// <summary>
        /// Values are not in declaration order: Integer2 to Integer4 follow Image, String and Font
        /// numerically.
        /// </summary>
        Integer2 = 8,
        Integer3 = 9,
        Integer4 = 10,
        Image = 5,
        String = 6,
        Font = 7
    }

    /// <summary>
    /// Bit values are passed to native code unchanged, so they must not be renumbered.
    /// </summary>
    public enum SBSPixelFormat
    {
        RGBA8 = 1 << 0,
        RGBA16 = 1 << 2,
        RGBA16F = 1 << 7,
        RGBA32F = 1 << 9
    }

    public enum SBSWorkflowType
    {
        None,
        MetallicRoughness,
        SpecularGlossiness
    }

    /// <summary>
    /// The resource-usage flags decide the processor cores a rendering takes; None and the other
    /// flags leave all cores to it.
    /// </summary>
    public enum SBSImageGenerationOptions
    {
        None = 0,
        LowResourceUsage = 1 << 0,
        MidResourceUsage = 1 << 1,
        /// <summary>
        /// Combines both lower flags, value 3.
        /// </summary>
        FullResourceUsage = 1 << 0 | 1 << 1,
        Images = 1 << 2,
        DDSCompression = 1 << 3,
    }
}
