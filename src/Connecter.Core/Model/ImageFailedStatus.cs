namespace Connecter.Model
{
    /// <summary>
    /// Reasons an image could not be added or read.
    /// </summary>
    public enum ImageFailedStatus
    {
        UnknownError = 0,

        ImageNotReadable = 1,

        PathNotSupported = 2,

        ImageAlreadyAdded = 3,

        /// <summary>
        /// The file exists, but its content is not stored on the local disk.
        /// </summary>
        ImageContentNotAvailableOnDisk = 4,

        ImageNotFound = 5
    }
}
