using Connecter.Model;

namespace Connecter.ViewModels.PreviewsPanel
{
    /// <summary>
    /// Specifies the current state of a full size thumbnail.
    /// </summary>
    internal enum FullSizePreviewState
    {
        /// <summary>
        /// The full size thumbnail has not been loaded.
        /// </summary>
        NotLoaded,

        /// <summary>
        /// The full size thumbnail is in the process of loading.
        /// </summary>
        Loading,
        
        /// <summary>
        /// The full size thumbnail has loaded successfully.
        /// </summary>
        Loaded,

        /// <summary>
        /// Loading the full size thumbnail has failed.
        /// </summary>
        Failed,
    }
}
