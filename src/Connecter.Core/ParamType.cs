namespace Connecter
{
    /// <summary>
    /// The stored value type of a param
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// No value stored - default state
        /// </summary>
        None,
        /// <summary>
        /// An integer value
        /// </summary>
        Int,
        /// <summary>
        /// A long integer value
        /// </summary>
        Long,
        /// <summary>
        /// An integer vector value
        /// </summary>
        IntVector,
        /// <summary>
        /// A float vector value
        /// </summary>
        FloatVector,
        /// <summary>
        /// Double-precision floating-point number, e.g. a C# double
        /// </summary>
        Double,
        /// <summary>
        /// Single-precision floating-point number, e.g. C++ float
        /// </summary>
        Float,
        /// <summary>
        /// Boolean type, true or false
        /// </summary>
        Bool,
        /// <summary>
        /// A string value
        /// </summary>
        String,
        /// <summary>
        /// A color value
        /// </summary>
        Color,
        /// <summary>
        /// A custom enumeration value
        /// </summary>
        Enum,
        /// <summary>
        /// A file path value
        /// </summary>
        FilePath,
        /// <summary>
        /// A folder path value
        /// </summary>
        FolderPath,
        /// <summary>
        /// Enum type ProductStatus
        /// </summary>
        Status,
        /// <summary>
        /// File formats
        /// </summary>
        FileFormats,
        /// <summary>
        /// A list of file formats
        /// </summary>
        FileFormatsList
    }
}
