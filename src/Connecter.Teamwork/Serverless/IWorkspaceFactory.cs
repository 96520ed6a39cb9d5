using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Used for creating teamwork servless alias workspaces.
    /// </summary>
    internal interface IWorkspaceFactory
    {
        #region Public methods

        /// <summary>
        /// Generates a new valid local path to an alias backup.
        /// </summary>
        /// <returns></returns>
        DirectoryPath GenerateNewLocalWorkspaceFullPath();

        /// <summary>
        /// Loads a teamwork alias.
        /// </summary>
        /// <param name="sharedWorkspacePath">A path to the network folder where all data of the teamwork normally resides.</param>
        /// <param name="localWorkspacePath">(Optional) path to local folder. If not set the shared folder is used.</param>
        ServerlessTeamworkWorkspace CreateWorkspace(DirectoryPath sharedWorkspacePath, DirectoryPath localWorkspacePath);
        #endregion
    }
}
