using Connecter.IO;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Defines parameters for <see cref="GenerateNewLocalWorkspaceFullPathAction"/>.
    /// </summary>
    internal class GenerateNewLocalWorkspaceFullPathActionParams
    {
        /// <summary>
        /// Gets path of the local directory where downloaded workspaces are saved.
        /// </summary>
        public DirectoryPath LocalWorkspacesDirectoryPath { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="GenerateNewLocalWorkspaceFullPathActionParams"/> class.
        /// </summary>
        /// <param name="localWorkspacesDirectoryPath">Path of the local directory where downloaded workspaces are saved.</param>
        public GenerateNewLocalWorkspaceFullPathActionParams(DirectoryPath localWorkspacesDirectoryPath)
        {
            // The path is stored as given; the action creates this directory if it does not exist
            // yet.
            LocalWorkspacesDirectoryPath = localWorkspacesDirectoryPath;
        }
    }
} // namespace Connecter.Teamwork.Serverless
