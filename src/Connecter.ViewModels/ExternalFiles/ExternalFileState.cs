using Connecter.Model;

namespace Connecter.ViewModels.ExternalFiles
{
    /// <summary>
    /// Specifies the state of the external file.
    /// </summary>
    internal enum ExternalFileState
    {
        /// <summary>
        /// The state of the file is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The file is in sync with the asset and nothing needs to be done.
        /// </summary>
        InSyncWithAsset,

        /// <summary>
        /// The file has been modified.
        /// </summary>
        Modified,
    }
}
