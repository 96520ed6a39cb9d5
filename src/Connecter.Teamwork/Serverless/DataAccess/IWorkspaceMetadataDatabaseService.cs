using Connecter.IO;
using System;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Creates database contexts for executing interactions on workspace on the metadata database.
    /// </summary>
    internal interface IWorkspaceMetadataDatabaseService
    {
        /// <summary>
        /// Acquires a database lock, uses the context for the passed database action and releases it.
        /// </summary>
        void ExecuteAction(DirectoryPath workspacePath, Action<WorkspaceMetadataDatabaseContext> action);

        /// <summary>
        /// Acquires a database lock, uses the context for the passed database action, releases it and returns the result.
        /// </summary>
        TResult ExecuteAction<TResult>(DirectoryPath workspacePath, Func<WorkspaceMetadataDatabaseContext, TResult> action);
    }
}
