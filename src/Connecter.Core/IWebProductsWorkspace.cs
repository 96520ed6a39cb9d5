using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// A workspace that holds web products with its own media folder, database and settings.
    /// </summary>
    public interface IWebProductsWorkspace
    {
        /// <summary>
        /// The type of this workspace
        /// </summary>
        WorkspaceType WorkspaceType { get; }

        /// <summary>
        /// The meta folder of this workspace
        /// </summary>
        DirectoryPath WorkspacePath { get; }

        /// <summary>
        /// The folder that holds the media files of the web products.
        /// </summary>
        DirectoryPath MediaDirectoryPath { get; }

        /// <summary>
        /// The database file that stores the web products.
        /// </summary>
        FilePath WebProductsDatabasePath { get; }

        IWorkspaceSettingsProvider SettingsProvider { get; }
    }
}
