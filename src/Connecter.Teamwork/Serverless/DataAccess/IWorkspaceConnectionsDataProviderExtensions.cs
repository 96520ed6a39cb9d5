using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Defines extension methods for <see cref="IWorkspaceConnectionsDataProvider"/> interface.
    /// </summary>
    public static class IWorkspaceConnectionsDataProviderExtensions
    {
        /// <summary>
        /// Gets directory paths assigned to local workspaces.
        /// </summary>
        /// <param name="provider">Provider to get workspaces of.</param>
        /// <returns>Local workspaces directories.</returns>
        public static IEnumerable<DirectoryPath> GetLocalWorkspacesDirectoryPaths(this IWorkspaceConnectionsDataProvider provider)
        {
            // ToArray runs the query once and returns a fixed snapshot, so callers can enumerate
            // it more than once without querying the provider again.
            return provider.GetAll().Select(c => c.LocalWorkspaceFullPath.ToDirectoryPath()).ToArray();
        }
    }
} // namespace Connecter.Teamwork.Serverless.DataAccess
