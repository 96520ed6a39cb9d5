namespace Connecter.Model
{
    /// <summary>
    /// None means no result yet; Sucess is spelled this way in the public contract.
    /// </summary>
    public enum GetPreviewImageStatus
    {
        None,
        Sucess,
        ImageMissing,
        ImageNotReadable,
        ImageNotAccessible,
        /// <summary>
        /// The preview size requested is not supported for this item.
        /// </summary>
        PreviewSizeNotSupported,
        /// <summary>
        /// Preview image could not be retrieved, because it is an embedded thumbnail and the Item's
        /// stored version no longer matches the actual file version.
        /// </summary>
        FileContentNotAvailableOnDisk
    }
}
