namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Parameters that DownloadStudioAction requires
    /// </summary>
    internal class DownloadStudioActionParams
    {
        /// <summary>
        /// The studio to download
        /// </summary>
        public PreviewRenderingStudio Studio { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadStudioActionParams(PreviewRenderingStudio studio)
        {
            // The studio is kept by reference, so changes the action makes to it are visible to
            // the caller.
            Studio = studio;
        }
    }
}
