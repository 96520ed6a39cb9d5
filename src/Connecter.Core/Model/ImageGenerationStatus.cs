namespace Connecter.Model
{
    /// <summary>
    /// Result of image generation; None is the default value zero.
    /// </summary>
    public enum ImageGenerationStatus
    {
        None = 0,

        /// <summary>
        /// The spelling is part of the public name, so renaming it breaks callers.
        /// </summary>
        Sucess = 1,

        /// <summary>
        /// The docuement does not support images.
        /// </summary>
        ImageNotSupported = 2,

        /// <summary>
        /// The image doc exists but is corrupt so not readable
        /// </summary>
        ImageNotReadable = 3,

        /// <summary>
        /// The document does not exist
        /// </summary>
        ImageMissing = 4,

        /// <summary>
        /// Failed to open the file maybe because user does not have permission to access that file.
        /// </summary>
        ImageNotAccessible = 5,

        /// <summary>
        /// The document supports the preview but the requested size is not supported.
        /// </summary>
        PreviewSizeNotSupported = 6,

        /// <summary>
        /// The file exists, but its content is not on local disk, so it cannot be read without
        /// fetching it first.
        /// </summary>
        FileContentNotAvailableOnDisk = 7
    }
}
