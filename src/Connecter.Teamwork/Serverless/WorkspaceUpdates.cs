using Connecter.DataAccess;
using Connecter.Teamwork.Serverless.DataAccess;
using System.Collections.Generic;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Contains a list sql updates which are used to update the database in <see cref="ServerlessTeamworkWorkspace"/> to the current version.
    /// </summary>
    internal static class WorkspaceUpdates
    {
        /// <summary>
        /// Generates updates for the local database.
        /// </summary>
        public static IEnumerable<IDatabaseUpdate> GetLocalDatabaseUpdates() => new IDatabaseUpdate[]
        {
            new UpdateToVer4_AddCategoryGUID(),
            new UpdateToVer5_AddDynamicSubsetsTable()
        };

        /// <summary>
        /// Generates updates for the teamwork events database (which is inside the workspace).
        /// </summary>
        public static IEnumerable<IDatabaseUpdate> GetWorkspaceEventsDatabaseUpdates() => new IDatabaseUpdate[]
        {
            new UpdateToVer2_AddTimestamp(),
            new UpdateToVer3_AddTransactionGuid()
        };
    }
}
