namespace Connecter
{
    /// <summary>
    /// The result status of reading metadata from a file stored in the workspace
    /// </summary>
    public enum ReadMetadataFromFileStatus
    {
        /// <summary>
        /// The outcome of reading metadata from a file.
        /// </summary>
        Successful = 0,
        NotAvailable = 1,
        FileContentNotAvailableOnDisk = 2
    }
}
