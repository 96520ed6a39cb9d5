namespace Connecter
{
    /// <summary>
    /// The explicit values may be stored, so they should not be renumbered.
    /// </summary>
    public enum ImageStorageMode
    {
        /// <summary>
        /// Whether to store or not the full size preview depends on the settings of the programs.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Do not store the full size preview - just link it from file system.
        /// </summary>
        LinkOnly = 1,

        /// <summary>
        /// Store the full size preview on the user's machine.
        /// </summary>
        StoreFullSizePreview = 2,

        /// <summary>
        /// Store the preview image in the program's database (no setting selects it; integration
        /// previews from the buffer are refused in it).
        /// </summary>
        Database = 3

    }
}
