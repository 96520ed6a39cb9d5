namespace Connecter.Model
{
    /// <summary>
    /// None means no attempt has been made yet.
    /// </summary>
    public enum GetThumbnailStatus
    {
        None,
        Successful,
        ImageNotAvailable,
        NotReadableFromFile,
        /// <summary>
        /// Thumbnail could not be retrieved, because it is an embedded thumbnail and the Item's
        /// stored version no longer matches the actual file version.
        /// </summary>
        FileContentNotAvailableOnDisk
    }
}
