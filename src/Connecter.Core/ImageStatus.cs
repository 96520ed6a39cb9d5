namespace Connecter
{
    /// <summary>
    /// The status of the image in terms of content
    /// </summary>
    public enum ImageStatus
    {
        /// <summary>
        /// It's not known if there is content
        /// </summary>
        Unknown,
        /// <summary>
        /// Something wrong happened while generating the preview
        /// </summary>
        Failed,
        /// <summary>
        /// Loading in progress
        /// </summary>
        Loading,
        /// <summary>
        /// Loading is complete and there is content
        /// </summary>
        Loaded,
        /// <summary>
        /// There is no content (not failed)
        /// </summary>
        NotLoaded,
        /// <summary>
        /// There is no content (failed). The image file might be missing or the image type is not supported.
        /// </summary>
        NotAvailable,
        /// <summary>
        /// There is no content (failed). The file containing the image is missing, 
        /// but this is an object associated with the main file, so it might be optional to delete in certain cases.
        /// (For example last frame image can be removed and generated again because it's small)
        /// </summary>
        Missing
    }
}
