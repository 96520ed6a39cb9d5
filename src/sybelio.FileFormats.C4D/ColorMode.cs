namespace Sybelio.FileFormats.C4D {
    /// <summary>
    /// Members take implicit values counting from zero, so inserting or reordering one shifts every
    /// later value. The list forms three blocks of ten with the same channel order: 8 bit (0–9), 16
    /// bit (10–19) and F (20–29). For example, RGB8 is 4, RGB16 is 14 and RGBF is 24.
    /// </summary>
    public enum ColorMode {
        ColorMode_None, // Nothing
        ColorMode_Alpha8, // 8 bit coverage
        ColorMode_Gray8, // 8 bit greyscale
        ColorMode_AGray8, // 8 bit greyscale and coverage
        ColorMode_RGB8, // 8 bit rgb
        ColorMode_ARGB8, // 8 bit rgb and coverage
        ColorMode_CMYK8, // 8 bit cmyk
        ColorMode_ACMYK8, // 8 bit cmyk and coverage
        ColorMode_Mask8, // 8 bit clipping mask
        ColorMode_AMask8, // 8 bit clipping mask and coverage
        /// <summary>
        /// This starts the 16 bit block, so its value is 10.
        /// </summary>
        ColorMode_None16, // Nothing
        ColorMode_Alpha16, // 16 bit coverage
        ColorMode_Gray16, // 16 bit greyscale
        ColorMode_AGray16, // 16 bit greyscale and coverage
        ColorMode_RGB16, // 16 bit rgb
        ColorMode_ARGB16, // 16 bit rgb and coverage
        ColorMode_CMYK16, // 16 bit cmyk
        ColorMode_ACMYK16, // 16 bit cmyk and coverage
        ColorMode_Mask16, // 16 bit clipping mask
        ColorMode_AMask16, // 16 bit clipping mask and coverage
        /// <summary>
        /// This starts the F block, so its value is 20.
        /// </summary>
        ColorMode_NoneF, // Nothing
        ColorMode_AlphaF, // 32 bit coverage
        ColorMode_GrayF, // 32 bit greyscale
        ColorMode_AGrayF, // 32 bit greyscale and coverage
        ColorMode_RGBF, // 32 bit rgb
        ColorMode_ARGBF, // 32 bit rgb and coverage
        ColorMode_CMYKF, // 32 bit cmyk
        ColorMode_ACMYKF, // 32 bit cmyk and coverage
        ColorMode_MaskF, // 32 bit clipping mask
        ColorMode_AMaskF // 32 bit clipping mask and coverage
    };
}
