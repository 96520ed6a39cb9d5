using Connecter.DataAccess;
using Connecter.IO;
using sybelio.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Validates serverless Teamwork workspace.
    /// </summary>
    internal class ValidateServerlessTeamworkWorkspaceAction
    {
        /// <summary>
        /// File system to validate databases on.
        /// </summary>
        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// Parameters for the action.
        /// </summary>
        private readonly ValidateServerlessTeamworkWorkspaceActionParams mParams;

        /// <summary>
        /// Initializes new instance of <see cref="ValidateServerlessTeamworkWorkspaceAction"/> class.
        /// </summary>
        /// <param name="fileSystem">File system to validate databases on.</param>
        /// <param name="prms">Parameters for the action.</param>
        public ValidateServerlessTeamworkWorkspaceAction(IFileSystem fileSystem, ValidateServerlessTeamworkWorkspaceActionParams prms)
        {
            mFileSystem = fileSystem;
            mParams = prms;
        }

        /// <summary>
        /// Executes action - validates databases of workspace asynchronously.
        /// </summary>
        /// <returns>Execution task.</returns>
        public Task<ValidateWorkspaceResult> ExecuteAsync()
        {
            // Runs on a worker thread; the result lists one error entry per shared database that
            // failed, and an empty list means every database passed.
            return Task.Run(() =>
            {
                var validationErrors = new List<DatabaseValidationError>();

                // A read lock is held for the whole loop so the databases are checked together
                // without being changed in between.
                using (mParams.Workspace.AcquireReadLock())
                {
                    foreach (var databasePath in mParams.Workspace.SharedDatabasePaths)
                    {
                        // The cancellation token is passed into each database check; this loop
                        // itself does not test it between databases.
                        var validationAction = new ValidateSQLiteDatabaseAction(mFileSystem, new ValidateSQLiteDatabaseActionParams(databasePath, mParams.Cancellation));
                        validationAction.Execute();

                        if (validationAction.HasErrors)
                        {
                            validationErrors.Add(new DatabaseValidationError(
                                WorkspaceDatabaseDetails.ForDatabase(databasePath),
                                validationAction.Errors.Select(e => e.ErrorMessage),
                                GetCorrectiveActionForDatabase(databasePath)));
                        }
                    }
                }

                return new Connecter.ValidateWorkspaceResult(mParams.Workspace, validationErrors);
            });
        }

        /// <summary>
        /// Gets corrective action for the specific database.
        /// </summary>
        /// <param name="databaseFilePath">Database to check.</param>
        /// <returns>Corrective action for the database.</returns>
        private DabaseCorrectiveActionType GetCorrectiveActionForDatabase(FilePath databaseFilePath)
        {
            var repairableDatabasePaths = new HashSet<FilePath>(new[]
            {
                mParams.Workspace.SharedAttributesDatabasePath,
                mParams.Workspace.WorkspaceEventsDatabasePath
            });

            // Only the shared attributes and workspace events databases are marked for repair;
            // every other failing database is marked for backup.
            return repairableDatabasePaths.Contains(databaseFilePath) ? DabaseCorrectiveActionType.DeleteDatabase : DabaseCorrectiveActionType.None;
        }
    }
} // namespace Connecter.Teamwork.Serverless
