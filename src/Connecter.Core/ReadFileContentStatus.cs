namespace Connecter
{
    /// <summary>
    /// The result status of reading content from a file stored in the workspace
    /// </summary>
    public enum ReadFileContentStatus
    {
        /// <summary>
        /// Whether the file content could be read.
        /// </summary>
        Successful = 0,
        ContentNotAvailableOnDisk = 1
    }
}
