namespace Connecter
{
    /// <summary>
    /// How the image is internally stored
    /// </summary>
    public enum ImageStorageType
    {
        /// <summary>
        /// The image file is linked from the file system
        /// </summary>
        LinkedFromFS = 0,
        /// <summary>
        /// The image file is stored inside the workspace only
        /// </summary>
        StoredInWorkspace = 1
    }
}
