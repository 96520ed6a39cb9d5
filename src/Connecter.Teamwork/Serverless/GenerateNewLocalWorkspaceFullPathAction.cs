using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;
using sybelio.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Generates full path for a new workspace.
    /// </summary>
    internal class GenerateNewLocalWorkspaceFullPathAction
    {
        /// <summary>
        /// Local file system.
        /// </summary>
        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// Data provider for workspace connections.
        /// </summary>
        private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;

        /// <summary>
        /// Action parameters.
        /// </summary>
        private readonly GenerateNewLocalWorkspaceFullPathActionParams mParams;

        /// <summary>
        /// Gets local directory where downloaded workspaces are saved.
        /// </summary>
        private DirectoryPath LocalWorkspacesDirectoryPath { get { return mParams.LocalWorkspacesDirectoryPath; } }

        /// <summary>
        /// Initializes new instance of <see cref="GenerateNewLocalWorkspaceFullPathAction"/> class.
        /// </summary>
        /// <param name="fileSystem">Local file system.</param>
        /// <param name="connectionsDataProvider">Data provider containing connections for workspaces.</param>
        /// <param name="prms">Action parameters.</param>
        public GenerateNewLocalWorkspaceFullPathAction(IFileSystem fileSystem, IWorkspaceConnectionsDataProvider connectionsDataProvider, GenerateNewLocalWorkspaceFullPathActionParams prms)
        {
            mFileSystem = fileSystem;
            mConnectionsDataProvider = connectionsDataProvider;
            mParams = prms;
        }

        /// <summary>
        /// Executes action - generates full path for the new workspace.
        /// </summary>
        /// <returns>Generated full path.</returns>
        public DirectoryPath Execute()
        {
            // The parent folder is created first so the returned child path always sits under an
            // existing directory, even on first use.
            mFileSystem.CreateDirectoryIfNotExists(LocalWorkspacesDirectoryPath);

            var localWorkspaceDirectoryPaths = mConnectionsDataProvider.GetLocalWorkspacesDirectoryPaths();

            // With no recorded connections the first workspace folder is always named "1".
            if (!localWorkspaceDirectoryPaths.Any())
            {
                return LocalWorkspacesDirectoryPath.GetChildDirectoryPath("1");
            }

            // Numbering follows the connections on record, not the folders on disk, so a folder
            // left behind by a removed connection can be chosen again.
            var nextDirectoryName = GetNextLocalWorkspaceDirectoryName(localWorkspaceDirectoryPaths);

            var fullPath = LocalWorkspacesDirectoryPath.GetChildDirectoryPath(nextDirectoryName);

            // A leftover folder with the chosen name is deleted so the new download starts in an
            // empty directory.
            if (mFileSystem.DirectoryExists(fullPath))
            {
                mFileSystem.DeleteDirectory(fullPath, false, false);
            }

            return fullPath;
        }

        /// <summary>
        /// Returns next local workspace directory name.
        /// </summary>
        /// <param name="localWorkspacesDirectoryPaths">Local workspaces.</param>
        /// <returns>Next local workspace directory name.</returns>
        private string GetNextLocalWorkspaceDirectoryName(IEnumerable<DirectoryPath> localWorkspacesDirectoryPaths)
        {
            // Starts at zero, so if no recorded folder name parses as a number the result is "1".
            var maxWorkspaceDirectoryNumber = 0L;

            foreach (var d in localWorkspacesDirectoryPaths)
            {
                var name = d.Name.ToString();

                long dir;

                // Only names that parse as a whole number count; for example "3", "10" and "abc"
                // give a maximum of 10 and a next name of "11".
                if (long.TryParse(name, out dir))
                {
                    if (dir > maxWorkspaceDirectoryNumber)
                    {
                        maxWorkspaceDirectoryNumber = dir;
                    }
                }
            }

            return (maxWorkspaceDirectoryNumber + 1).ToString();
        }
    }
} // namespace Connecter.Teamwork.Serverless
