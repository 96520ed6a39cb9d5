namespace Connecter.Model
{
    /// <summary>
    /// Description properties of a file
    /// </summary>
    public static class FileDescriptionProperties
    {
        /// <summary>
        /// The size of the file
        /// </summary>
        public static readonly string Size = "Size";

        /// <summary>
        /// Gets the creation time of the file
        /// </summary>
        public static readonly string CreationTime = "CreationTime";

        /// <summary>
        /// Gets the last write time of the file
        /// </summary>
        public static readonly string LastWriteTime = "LastWriteTime";

        /// <summary>
        /// Gets the last access time of the file
        /// </summary>
        public static readonly string LastAccessedTime = "LastAccessedTime";
    }
}
